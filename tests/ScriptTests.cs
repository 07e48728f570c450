/*
 * Builds scenes through Program.Build and drives one script at a time the way the host loop does.
 * Scene.Step moves the shared static clock forward by 0.02 s and sends a single message, and
 * Scene.Send delivers a UDP packet of floats to a receiver's localhost port. Each test uses its
 * own port, set on the script before Start. It then reads back what the script drove: leg drive
 * parameters, joint targets, propeller angles, or the force and torque left on the Rigidbody.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using UnityEngine;
using Xunit;

// GameObject.Find searches every object in the process, and the scenes share their names.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Scenes are built by the host part; each receiver gets a port of its own before Start.
internal static class Scene
{
    /// <summary>
    /// Each float becomes four bytes in the machine's byte order, joined in order, so five floats
    /// make a 20-byte packet. The 50 ms pause gives the receiver time before the next step reads
    /// it.
    /// </summary>
    public static void Send(int port, params float[] values)
    {
        byte[] packet = values.SelectMany(BitConverter.GetBytes).ToArray();
        using UdpClient sender = new UdpClient();
        sender.Send(packet, packet.Length, "127.0.0.1", port);
        Thread.Sleep(50);
    }

    public static void Step(GameObject o, string method)
    {
        // Time.time keeps growing across tests because it is static, so expected values are
        // computed from Time.time instead of fixed numbers.
        Time.time += 0.02f;
        Time.deltaTime = 0.02f;
        o.SendMessage(method);
    }
}

public class RoboDogTests
{
    /// <summary>
    /// These are the expected values per leg, in Program.Legs order, after the gait packet below.
    /// Phases are in degrees and are converted to radians when compared.
    /// </summary>
    private static readonly float[] Phases = { 60, 120, -60, -120, 60, 120, -60, -120 };
    private static readonly float[] Amplitudes = { 13, 13, 12, 12, -19, -19, -27, -27 };
    private static readonly float[] Offsets = { 18.5f, 18.5f, 18, 18, -37.5f, -37.5f, -38, -38 };

    private static List<GameObject> StartedRoboDog(int port)
    {
        List<GameObject> scene = Program.Build("robodog");
        scene.Last().GetComponent<MainController>().port = port;
        foreach (GameObject o in scene)
            o.SendMessage("Start");
        return scene;
    }

    private static RoboDogControl Leg(List<GameObject> scene, int i) => scene[i].GetComponent<RoboDogControl>();

    [Fact]
    public void GaitPacketSetsEveryLeg()
    {
        List<GameObject> scene = StartedRoboDog(12401);
        // phase, skewPhase, amplitudeChange, amplitudeChangeBackOnly, frequency
        Scene.Send(12401, 90, 30, 2, 1, 5);
        Scene.Step(scene.Last(), "Update");

        for (int i = 0; i < 8; i++)
        {
            Assert.Equal(Phases[i] * MathF.PI / 180, Leg(scene, i).phase, 3);
            Assert.Equal(Amplitudes[i], Leg(scene, i).amplitude);
            Assert.Equal(Offsets[i], Leg(scene, i).offset);
            Assert.Equal(5, Leg(scene, i).frequency);
        }
    }

    [Fact]
    public void NewestPacketCountsAndOthersLeaveTheLegs()
    {
        List<GameObject> scene = StartedRoboDog(12402);
        Scene.Send(12402, 10, 0, 0, 0, 1);
        Scene.Send(12402, 90, 30, 2, 1, 5);
        Scene.Step(scene.Last(), "Update");
        Assert.Equal(5, Leg(scene, 0).frequency);

        // A four-float packet and a six-float packet follow, and the legs are expected to keep
        // every value from the earlier five-float packet.
        Scene.Send(12402, 10, 0, 0, 1);
        Scene.Step(scene.Last(), "Update");
        Scene.Send(12402, 10, 0, 0, 0, 1, 0);
        Scene.Step(scene.Last(), "Update");
        Scene.Step(scene.Last(), "Update");
        Assert.Equal(Phases[0] * MathF.PI / 180, Leg(scene, 0).phase, 3);
        Assert.Equal(Amplitudes[0], Leg(scene, 0).amplitude);
        Assert.Equal(Offsets[0], Leg(scene, 0).offset);
        Assert.Equal(5, Leg(scene, 0).frequency);
    }

    [Fact]
    public void JointFollowsTheSine()
    {
        // The drive fields are set before Start, and the target must equal 15 + 10 sin(4t + 0.5)
        // at the time t reached by the single step.
        GameObject link = Program.Build("robodog")[0];
        RoboDogControl control = link.GetComponent<RoboDogControl>();
        control.offset = 15;
        control.amplitude = 10;
        control.frequency = 4;
        control.phase = 0.5f;
        link.SendMessage("Start");
        Scene.Step(link, "FixedUpdate");

        Assert.Equal(15 + 10 * MathF.Sin(4 * Time.time + 0.5f), link.GetComponent<ArticulationBody>().xDrive.target, 4);
    }

    [Fact]
    public void FixedJointMotionFollowsTheCosine()
    {
        GameObject link = Program.Build("robodog2")[0];
        link.SendMessage("Start");
        Scene.Step(link, "FixedUpdate");

        Assert.Equal(-30 - 15 * MathF.Cos(10 * Time.time), link.GetComponent<ArticulationBody>().xDrive.target, 4);
    }
}

public class PropellerTests
{
    [Fact]
    public void PropellersTurnOppositeWaysAboutForward()
    {
        // One 0.02 s Update turns propeller_1 to 20° and propeller_2 to 340°, that is -20°.
        // Comparing the F2 strings absorbs tiny float error.
        List<GameObject> scene = Program.Build("quadrotor");
        Scene.Step(scene[1], "Update");
        Scene.Step(scene[2], "Update");

        Assert.Equal(new Vector3(0, 0, 20).ToString(), scene[1].transform.eulerAngles.ToString());
        Assert.Equal(new Vector3(0, 0, 340).ToString(), scene[2].transform.eulerAngles.ToString());
    }
}

public class QuadrotorTests
{
    private const float G = 9.81f;

    private static Rigidbody Started(string name, int port, Vector3 position)
    {
        // Build puts the body at index 0, and the position set here replaces the one Build gave
        // before Start runs.
        GameObject body = Program.Build(name)[0];
        body.transform.position = position;
        if (name == "quadrotor")
            body.GetComponent<QuadrotorController>().port = port;
        else
            body.GetComponent<QuadrotorDynamics>().port = port;
        body.SendMessage("Start");
        return body.GetComponent<Rigidbody>();
    }

    // For a level body at rest whose error e lies in the x-z plane of the controller's z-up frame, with
    // e.x >= 0 and the force demand (-k e + m g z) pointing up, the thrust is m g - k e.z along up, and
    // the torque about Unity's z is -k_Rd times the x of the unit force demand.
    private static void AssertPushes(Rigidbody rb, float k, float k_Rd, float ex, float ez)
    {
        // Take k 50, k_Rd 25, e.x 1 and e.z -1. Then fx = -50 and fz = 59.81, so the unit demand's
        // x is -50/77.96. The torque is about 16.03 and the thrust 59.81, since mass is 1 on the
        // Rigidbody.
        float fx = -k * ex, fz = -k * ez + G;
        float torque = -k_Rd * fx / MathF.Sqrt(fx * fx + fz * fz);
        Assert.Equal(0, (rb.GetAccumulatedForce() - new Vector3(0, G - k * ez, 0)).magnitude, 3);
        Assert.Equal(0, (rb.GetAccumulatedTorque() - new Vector3(0, 0, torque)).magnitude, 3);
    }

    [Theory]
    [InlineData("quadrotor", 12403, 50, 25)]
    [InlineData("dynamics", 12405, 10, 18)]
    public void FliesToTheTarget(string name, int port, float k, float k_Rd)
    {
        Rigidbody rb = Started(name, port, new Vector3(0, 1, 0));
        Scene.Send(port, -1, 0, 2, 0, 0, 0, 1);
        Scene.Step(rb.gameObject, "FixedUpdate");

        AssertPushes(rb, k, k_Rd, 1, -1);
    }

    [Fact]
    public void ControllerHoldsItsTargetAndTakesTheOriginWithoutAValidPacket()
    {
        // With no packet the test expects the origin as the target, so from (2, -1, 0) the errors
        // are 2 and -1.
        Rigidbody rb = Started("quadrotor", 12404, new Vector3(2, -1, 0));
        Scene.Step(rb.gameObject, "FixedUpdate");
        AssertPushes(rb, 50, 25, 2, -1);

        Scene.Send(12404, 1, 0, 0, 0, 0, 0, 1);
        Scene.Step(rb.gameObject, "FixedUpdate");
        // Only the pushes from the last step are read, because the Rigidbody clears its totals
        // whenever Time.time has moved on.
        Scene.Step(rb.gameObject, "FixedUpdate");
        AssertPushes(rb, 50, 25, 1, -1);

        // Right over the target the heading falls back to x.
        Scene.Send(12404, 2, 0, 0, 0, 0, 0, 1);
        Scene.Step(rb.gameObject, "FixedUpdate");
        AssertPushes(rb, 50, 25, 0, -1);

        // A three-float packet is expected to bring back the origin target, giving the same pushes
        // as at the start.
        Scene.Send(12404, 1, 0, 2);
        Scene.Step(rb.gameObject, "FixedUpdate");
        AssertPushes(rb, 50, 25, 2, -1);
    }

    [Fact]
    public void DynamicsAddsNothingWithoutAValidPacket()
    {
        Rigidbody rb = Started("dynamics", 12406, new Vector3(2, 1, 0));
        Scene.Step(rb.gameObject, "FixedUpdate");
        Assert.Equal(0, rb.GetAccumulatedForce().magnitude + rb.GetAccumulatedTorque().magnitude);

        Scene.Send(12406, 1, 0, 2);
        Scene.Step(rb.gameObject, "FixedUpdate");
        Assert.Equal(0, rb.GetAccumulatedForce().magnitude + rb.GetAccumulatedTorque().magnitude);
    }
}
