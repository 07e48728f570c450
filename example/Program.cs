// Plays the Unity engine's part for the scripts in src/: builds a scene's objects, calls Start, then
// FixedUpdate and Update every 0.02 s in real time, and prints once a second what the scripts drove.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Threading;
using UnityEngine;

public static class Program
{
    /// <summary>
    /// The order fixes each link's index in the list Build returns, upper legs at 0 to 3 and lower
    /// legs at 4 to 7, and the tests match their per-leg tables against these indices.
    /// </summary>
    public static readonly string[] Legs =
    {
        "rb_upper_leg_link", "lb_upper_leg_link", "rf_upper_leg_link", "lf_upper_leg_link",
        "rb_lower_leg_link", "lb_lower_leg_link", "rf_lower_leg_link", "lf_lower_leg_link",
    };

    public static int Main(string[] args)
    {
        // A missing argument and an unknown scene name both leave scene null, so both end at the
        // usage message with exit code 2.
        List<GameObject> scene = args.Length > 0 ? Build(args[0]) : null;
        if (scene == null)
        {
            Console.Error.WriteLine("usage: dotnet run --project example -- robodog|robodog2|quadrotor|dynamics [SECONDS]");
            return 2;
        }
        // The invariant culture makes 2.5 read the same under any locale; a value that is not a
        // number throws.
        float seconds = args.Length > 1 ? float.Parse(args[1], CultureInfo.InvariantCulture) : 10;

        foreach (GameObject o in scene)
            o.SendMessage("Start");
        Stopwatch clock = Stopwatch.StartNew();
        // There are fifty steps per second of run time: 10 s gives 500 steps, and 2.51 s gives
        // 125, since the loop stops at the last whole step.
        for (int step = 1; step <= seconds * 50; step++)
        {
            Time.deltaTime = 0.02f;
            // Time is set from the step count rather than added up, so no rounding builds up over
            // a long run.
            Time.time = step * 0.02f;
            foreach (GameObject o in scene)
                o.SendMessage("FixedUpdate");
            foreach (GameObject o in scene)
                o.SendMessage("Update");
            if (step % 50 == 0)
                Console.WriteLine(Report(scene));
            // Step n is due n × 20 ms after the clock started. With 45 ms gone, step 3 sleeps 15
            // ms. A late step does not sleep, so later steps catch up.
            int wait = step * 20 - (int)clock.ElapsedMilliseconds;
            if (wait > 0)
                Thread.Sleep(wait);
        }
        return 0;
    }

    // The objects of a scene with their scripts, not yet started; null for an unknown scene.
    public static List<GameObject> Build(string scene)
    {
        List<GameObject> objects = new List<GameObject>();
        GameObject Add(string name)
        {
            GameObject o = new GameObject(name);
            objects.Add(o);
            return o;
        }

        if (scene == "robodog" || scene == "robodog2")
        {
            foreach (string leg in Legs)
            {
                GameObject link = Add(leg);
                link.AddComponent<ArticulationBody>();
                if (scene == "robodog")
                    link.AddComponent<RoboDogControl>();
                else
                    link.AddComponent<RoboDogControl2>();
            }
            // The controller is added after the eight links, so it is the last object in the list.
            if (scene == "robodog")
                Add("robodog").AddComponent<MainController>();
        }
        else if (scene == "quadrotor" || scene == "dynamics")
        {
            GameObject body = Add("quadrotor");
            body.tag = "Quadrotor";
            body.transform.position = new Vector3(0, 1, 0);
            body.AddComponent<Rigidbody>();
            if (scene == "quadrotor")
                body.AddComponent<QuadrotorController>();
            else
                body.AddComponent<QuadrotorDynamics>();
            // The propellers take indices 1 to 4 after the body at 0, alternating the two turning
            // scripts.
            Add("propeller_1").AddComponent<PropellersRotate>();
            Add("propeller_2").AddComponent<PropellersRotateInv>();
            Add("propeller_3").AddComponent<PropellersRotate>();
            Add("propeller_4").AddComponent<PropellersRotateInv>();
        }
        else
            return null;
        return objects;
    }

    private static string Report(List<GameObject> scene)
    {
        string line = $"t={Time.time:F2}";
        foreach (GameObject o in scene)
        {
            // Checks go joint, then body, then propeller script, so each object prints at most
            // once. The force and torque shown are those added during the current step.
            if (o.GetComponent<ArticulationBody>() is ArticulationBody joint)
                line += $" {o.name}={joint.xDrive.target:F2}";
            else if (o.GetComponent<Rigidbody>() is Rigidbody rb)
                line += $" force={rb.GetAccumulatedForce()} torque={rb.GetAccumulatedTorque()}";
            else if (o.GetComponent<MonoBehaviour>() is PropellersRotate or PropellersRotateInv)
                line += $" {o.name}={o.transform.eulerAngles.z:F1}";
        }
        return line;
    }
}
