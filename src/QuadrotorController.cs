/*
 * Flies a rigid-body quadrotor toward a target position read from UDP, using a geometric position
 * and attitude controller. Each physics step, FixedUpdate calls GrabPose for the newest
 * seven-float pose and passes it with the Rigidbody to Controller. It then applies the returned
 * thrust along the body's up axis, together with the returned torques. Controller works in a frame
 * with Unity's y and z swapped: it builds a desired attitude from the force needed to reach the
 * target and compares it with the current attitude through the 3x3 helpers.
 */
using System.Net.Sockets;
using System.Net;
using System;
using UnityEngine;

public class QuadrotorController : MonoBehaviour
{
    public string host = "localhost";
    public int port = 12346;
    public float thrust;
    public Rigidbody rb;
    public byte[] timestamp;
    public bool timestamp_valid;
    private UdpClient udp_client;
    private IPEndPoint ip_endpoint;
    /// <summary>
    /// Holds the last decoded pose between steps and starts as seven zeros; GrabPose returns it
    /// whenever no packet is waiting.
    /// </summary>
    private float[] pose_vector = new float[POSE_LENGTH];
    public GameObject vehicle;
    /// <summary>
    /// Seven floats per datagram, 28 bytes; Controller uses only the first three, the target
    /// position.
    /// </summary>
    private const int POSE_LENGTH = 7;
    private const int STAMP_LENGTH = 0;

    private void Connect()
    {
        try
        {
            Debug.Log("Pose Grabber Setting Up Connection");
            udp_client = new UdpClient(port);
        }
        catch (Exception err)
        {
            Debug.Log(err.Message);
        }
    }

    private void Start()
    {
        Connect();
        timestamp = new byte[0];
        timestamp_valid = false;
        // Controller reads mass, velocity and angular velocity from this body every step, so a
        // Rigidbody must sit on the same object; this also overrides any inspector value.
        rb = GetComponent<Rigidbody>();
    }
    // Returns a pose vector (of length 7)
    private float[] GrabPose()
    {
        byte[] pose = null;
        Debug.Log("Trying to grab pose");
        if (udp_client?.Available > 0)
        {
            Debug.Log("UDP client available");
            // Drains the queue and keeps only the newest datagram.
            while (udp_client.Available > 0)
            {
                pose = udp_client.Receive(ref ip_endpoint);
            }
            // The field is replaced with zeros before the length check, so after a wrongly sized
            // packet later idle steps also target the origin.
            pose_vector = new float[POSE_LENGTH];
            if ((POSE_LENGTH * 4) == pose.Length)
            {
                Array.Copy(pose, timestamp, STAMP_LENGTH);
                timestamp_valid = true;
                for (int i = 0; i < POSE_LENGTH; ++i)
                {
                    pose_vector[i] = BitConverter.ToSingle(pose, 4 * i);
                }
            }
            else
            {
                Debug.Log("Failed to read a pose from UDP data");
                // A wrongly sized packet yields the origin with the identity quaternion, whose w
                // comes last in Unity's constructor order.
                return new float[] { 0, 0, 0, 1, 0, 0, 0 };
            }
            return pose_vector;
        }
        Debug.Log("UDP client not available");
        // With no packet this step the last target is held; before the first packet it is the
        // origin.
        return pose_vector;
    }
    private void SetVehiclePose(float[] pose)
    {
        vehicle.transform.position = new Vector3(pose[0], pose[1], pose[2]);
        vehicle.transform.rotation = new Quaternion(pose[3], pose[4], pose[5], pose[6]);
    }

    private float[,] MatrixTranspose(float[,] Matrix)
    {
        // These matrix helpers work only on 3x3 arrays and return new arrays, leaving their inputs
        // unchanged.
        float[,] Transpose = new float[,] { { Matrix[0, 0], Matrix[1, 0], Matrix[2, 0] }, { Matrix[0,1], Matrix[1, 1], Matrix[2, 1] }, { Matrix[0, 2], Matrix[1, 2], Matrix[2, 2] } };
        return Transpose;
    }
    private float[,] MatrixSubtraction(float[,] MatrixA, float[,] MatrixB)
    {
     
        float[,] Result = new float[,] { { MatrixA[0,0] - MatrixB[0,0], MatrixA[0, 1] - MatrixB[0, 1], MatrixA[0, 2] - MatrixB[0, 2] }, 
                                         { MatrixA[1, 0] - MatrixB[1, 0], MatrixA[1, 1] - MatrixB[1, 1], MatrixA[1, 2] - MatrixB[1, 2] }, 
                                         { MatrixA[2, 0] - MatrixB[2, 0], MatrixA[2, 1] - MatrixB[2, 1], MatrixA[2, 2] - MatrixB[2, 2] } };
        return Result;
    }

    private float[,] MatrixMultiplication(float[,] MatrixA, float[,] MatrixB)
    {
        float[,] Result = new float[,] {
            { MatrixA[0, 0]*MatrixB[0, 0] + MatrixA[0, 1]*MatrixB[1,0] +  MatrixA[0,2]*MatrixB[2,0],
              MatrixA[0, 0]*MatrixB[0, 1] + MatrixA[0, 1]*MatrixB[1,1] +  MatrixA[0,2]*MatrixB[2,1],
              MatrixA[0, 0]*MatrixB[0, 2] + MatrixA[0, 1]*MatrixB[1,2] +  MatrixA[0,2]*MatrixB[2,2]},

            { MatrixA[1, 0]*MatrixB[0, 0] + MatrixA[1, 1]*MatrixB[1,0] +  MatrixA[1,2]*MatrixB[2,0],
              MatrixA[1, 0]*MatrixB[0, 1] + MatrixA[1, 1]*MatrixB[1,1] +  MatrixA[1,2]*MatrixB[2,1],
              MatrixA[1, 0]*MatrixB[0, 2] + MatrixA[1, 1]*MatrixB[1,2] +  MatrixA[1,2]*MatrixB[2,2]},

            { MatrixA[2, 0]*MatrixB[0, 0] + MatrixA[2, 1]*MatrixB[1,0] +  MatrixA[2,2]*MatrixB[2,0],
              MatrixA[2, 0]*MatrixB[0, 1] + MatrixA[2, 1]*MatrixB[1,1] +  MatrixA[2,2]*MatrixB[2,1],
              MatrixA[2, 0]*MatrixB[0, 2] + MatrixA[2, 1]*MatrixB[1,2] +  MatrixA[2,2]*MatrixB[2,2]}
        };
        return Result;
    }

    private Vector3 MatrixVectorMultiplication(float[,] Matrix, Vector3 Vector)
    {
        Vector3 Result = new Vector3(0, 0, 0);
        Result.x = Matrix[0, 0] * Vector.x + Matrix[0, 1] * Vector.y + Matrix[0, 2] * Vector.z; 
        Result.y = Matrix[1, 0] * Vector.x + Matrix[1, 1] * Vector.y + Matrix[1, 2] * Vector.z;
        Result.z = Matrix[2, 0] * Vector.x + Matrix[2, 1] * Vector.y + Matrix[2, 2] * Vector.z;
        return Result;
    }

    private float VectorVectorMultiplication(Vector3 VectorA, Vector3 VectorB)
    {
        float Result = VectorA.x* VectorB.x+ VectorA.y* VectorB.y+ VectorA.z* VectorB.z;
        return Result;
    }

    private float[,] MatrixScalarMultiplication(float[,] MatrixA, float Scalar)
    {
        float[,] Result = new float[,] {  { Scalar*MatrixA[0, 0], Scalar*MatrixA[0, 1], Scalar*MatrixA[0, 2] },
                                          { Scalar*MatrixA[1, 0], Scalar*MatrixA[1, 1], Scalar*MatrixA[1, 2] },
                                          { Scalar*MatrixA[2, 0], Scalar*MatrixA[2, 1], Scalar*MatrixA[2, 2] } };
        return Result;
    }
    
    // Returns a control inputs vector (of length 4)
    private Vector4 Controller(float[] pose, Rigidbody rb)
    {

        float m = rb.mass;
        float g = 9.81f;

        // k and k_v weight position and velocity error, k_Rd attitude error and k_omega rate
        // error. Because k_omega is negative, the rate term enters M as +3.5 times e_omega.
        float k = 50;
        float k_v = 72;
        float k_Rd = 25;
        float k_omega = -3.5f;

        Vector3 q = rb.transform.position;
        // Unity is y-up; swapping y and z gives a frame whose third component is height, matching
        // the gravity direction (0, 0, -1) used below.
        Vector3 q_f = new Vector3(q.x, q.z, q.y);

        Vector3 q_d = rb.velocity;
        q_d = new Vector3 (q_d.x, q_d.z, q_d.y);
        Vector3 R = rb.transform.eulerAngles;
        // eulerAngles are degrees from 0 to 360 in Unity's x, y, z order. Each is negated, turned
        // into radians and reordered to x, z, y, so a 90° x angle becomes −π/2.
        R = new Vector3(-R.x / 180 * Mathf.PI, -R.z / 180 * Mathf.PI, -R.y / 180 * Mathf.PI);
        
        // The target is taken as already in the swapped frame: pose[1] is compared with Unity's z
        // position and pose[2] with its y.
        Vector3 T = new Vector3(pose[0], pose[1], pose[2]);
        // Desired acceleration, velocity and angular rate are all zero, so the controller
        // regulates to a fixed point.
        Vector3 q_ddT = new Vector3(0, 0, 0);
        Vector3 q_d3 = new Vector3(0, 0, 0);
        Vector3 omega_d = new Vector3(0, 0, 0);
        Vector3 e = q_f - T;
        Vector3 e_dot = q_d - q_d3;
        // With m = 1 and the body at rest on target, e and e_dot are zero and the demand is (0, 0,
        // 9.81), pure hover thrust against gravity.
        Vector3 ForceDesired = -k * e - k_v * e_dot - m * g * new Vector3(0, 0, -1) + m * q_ddT;
        Vector3 ZBDesired = new Vector3(0, 0, 0);
        if (ForceDesired.magnitude < 0)
        {
            ZBDesired = (-k * e - k_v * e_dot - m * g * new Vector3(0, 0, -1) + m * q_ddT) / 0.1f;
        }
        else
        {
            ForceDesired = -k * e - k_v * e_dot - m * g * new Vector3(0, 0, -1) + m * q_ddT;
            // Normalising gives the desired body z axis; a zero force vector would divide by
            // zero.
            ZBDesired = (-k * e - k_v * e_dot - m * g * new Vector3(0, 0, -1) + m * q_ddT) / ForceDesired.magnitude;
        }
        
        // The desired x axis lies along the horizontal position error, or along x when the vehicle
        // is over the target and that error is zero.
        Vector3 xcDesired = e.x == 0 && e.y == 0 ? new Vector3(1, 0, 0) : new Vector3(e.x, e.y, 0);
        Vector3 ZBcrossXC = Vector3.Cross(ZBDesired, xcDesired);
        // Dividing by the cross product's length gives a unit y axis. For example, ZBDesired
        // (0,0,1) and xc (2,0,0) give (0,2,0)/2 = (0,1,0).
        Vector3 YBDesired = Vector3.Cross(ZBDesired, xcDesired) / ZBcrossXC.magnitude;
        // The x axis is made perpendicular to ZBDesired and YBDesired so that Rd is a rotation.
        xcDesired = Vector3.Cross(YBDesired, ZBDesired);
        // Rows of Rd_Matrix hold the desired x, y and z axes.
        float[,] Rd_Matrix = new float[,] { { xcDesired[0], xcDesired[1], xcDesired[2] }, { YBDesired[0], YBDesired[1], YBDesired[2] }, { ZBDesired[0], ZBDesired[1], ZBDesired[2] } };

        // Each elementary rotation is built from its angle and then transposed; Ry3 below
        // multiplies them as pitch·(roll·yaw) and is the matrix compared with Rd_Matrix.
        float[,] R_pitch3 = MatrixTranspose( new float[,] { {1 , 0, 0 },
                                                 { 0, Mathf.Cos(R[0]), -Mathf.Sin(R[0])},
                                                 { 0, Mathf.Sin(R[0]), Mathf.Cos(R[0]) } });

        float[,] R_roll3 = MatrixTranspose(new float[,] { {Mathf.Cos(R[1]), 0, Mathf.Sin(R[1]) },
                                                { 0, 1, 0},
                                                { -Mathf.Sin(R[1]), 0, Mathf.Cos(R[1])}});

        float[,] R_yaw3 = MatrixTranspose(new float[,] { {Mathf.Cos(R[2]), -Mathf.Sin(R[2]), 0 },
                                                { Mathf.Sin(R[2]), Mathf.Cos(R[2]), 0 },
                                                { 0, 0, 1}});
        float[,] Ry3 = MatrixMultiplication(R_pitch3, MatrixMultiplication(R_roll3,R_yaw3));
        Vector3 omega = rb.angularVelocity;
        // Angular velocity gets the same axis swap and sign flip as the Euler angles.
        omega = new Vector3(-omega.x, -omega.z, -omega.y);
        // Wy is half of Rdᵀ·Ry3 − Ry3ᵀ·Rd, a skew-symmetric matrix, and Wy_Vector reads its three
        // independent entries. When Ry3 equals Rd_Matrix both products match and the error is
        // zero.
        float[,] Wy = MatrixScalarMultiplication((MatrixSubtraction(MatrixMultiplication(MatrixTranspose(Rd_Matrix), Ry3), 
                                         MatrixMultiplication(MatrixTranspose(Ry3), Rd_Matrix))),0.5f);
        Vector3 Wy_Vector = new Vector3(Wy[2, 1], Wy[0, 2], Wy[1, 0]);
        Vector3 e_omega = omega - MatrixVectorMultiplication(MatrixTranspose(Ry3), MatrixVectorMultiplication(Rd_Matrix, omega_d));
        // Thrust is the force demand ForceDesired projected on the body z axis.
        float u1 = VectorVectorMultiplication((-k * e - k_v * e_dot - m * g * new Vector3(0, 0, -1) + m * q_ddT),
                                 MatrixVectorMultiplication(Ry3, new Vector3(0, 0, 1)));
        Vector3 M = -k_Rd * Wy_Vector - k_omega * e_omega;
        Vector4 result = new Vector4( M.x, M.y, M.z, u1);
        return result;
    }

    void OnDestroy()
    {
        udp_client?.Close();
    }

    // Update is called once per frame
    void Update()
    {
    }

    void FixedUpdate()
    {
        float[] pose = GrabPose();
        Vector3 Reference_Position = GameObject.FindGameObjectWithTag("Quadrotor").transform.position;
        Vector4 inputs = Controller(pose, rb);
        // Controller's torques come back in the swapped frame, so y and z are exchanged again
        // before AddTorque.
        Vector3 Torque_Inputs = new Vector3(inputs.x, inputs.z, inputs.y);
        // Thrust u1 is applied along the object's own up axis, so it tilts with the body.
        rb.AddForce(transform.up * inputs.w);
        rb.AddTorque(Torque_Inputs);
    }
}
