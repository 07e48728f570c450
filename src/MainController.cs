/*
 * Receives a five-float gait command over UDP and turns it into sine-drive parameters for the
 * eight leg joints of the robot dog. Each frame Update calls GrabControl, which drains the socket
 * and decodes the newest datagram. When a valid one arrives, its values are stored in the public
 * fields and written into each leg's RoboDogControl, whose FixedUpdate computes the joint target
 * from them. Start must run first, because it caches the leg components and opens the socket that
 * GrabControl reads.
 */
using System.Net.Sockets;
using System.Net;
using System;
using UnityEngine;

public class MainController : MonoBehaviour
{
    public string host = "localhost";
    public int port = 12346;
    /// <summary>
    /// Stays an empty array, because with STAMP_LENGTH at 0 no bytes are ever copied into it.
    /// </summary>
    public byte[] timestamp;
    /// <summary>
    /// Set once the first datagram of the expected size is decoded; nothing clears it afterwards.
    /// </summary>
    public bool timestamp_valid;
    private UdpClient udp_client;
    private IPEndPoint ip_endpoint;
    /// <summary>
    /// Number of floats per command datagram, so a valid packet is POSE_LENGTH * 4 = 20 bytes.
    /// </summary>
    private const int POSE_LENGTH = 5;
    private const int STAMP_LENGTH = 0;

    private GameObject rb_upper_leg_link;
    private GameObject lb_upper_leg_link;
    private GameObject rf_upper_leg_link;
    private GameObject lf_upper_leg_link;
    private GameObject rb_lower_leg_link;
    private GameObject lb_lower_leg_link;
    private GameObject rf_lower_leg_link;
    private GameObject lf_lower_leg_link;
    
    private RoboDogControl rb_upper_leg_linkScript;
    private RoboDogControl lb_upper_leg_linkScript;
    private RoboDogControl rf_upper_leg_linkScript;
    private RoboDogControl lf_upper_leg_linkScript;
    private RoboDogControl rb_lower_leg_linkScript;
    private RoboDogControl lb_lower_leg_linkScript;
    private RoboDogControl rf_lower_leg_linkScript;
    private RoboDogControl lf_lower_leg_linkScript;


    /// <summary>
    /// Last accepted command in wire order: phase, skew phase, amplitude change, back-only
    /// amplitude change, frequency.
    /// </summary>
    public float[] inputs_ = new float[POSE_LENGTH];
    
    public float frequency = 4;
    public float phase;
    public float skewPhase;
    public float amplitudeChange;
    public float amplitudeChangeBackOnly;

    private void Connect()
    {
        try
        {
            Debug.Log("Pose Grabber Setting Up Connection");
            // If binding fails the client stays null and GrabControl finds no packet.
            udp_client = new UdpClient(port);
        }
        catch(Exception err)
        {
            Debug.Log(err.Message);
        }
    }

    // Returns a control input vector (of length 5)
    private float[] GrabControl()
    {
        byte[] control = null;
        Debug.Log("Trying to grab pose");
        // When the socket failed to open, the null-conditional yields null and null > 0 is false,
        // so that case falls through to return null.
        if(udp_client?.Available > 0)
        {
            Debug.Log("UDP client available");
            // Reads every queued datagram and keeps only the newest, so a backlog from a faster
            // sender is dropped rather than played back over many frames.
            while(udp_client.Available > 0)
            {
                control = udp_client.Receive(ref ip_endpoint);
            }
            float[] control_vector = new float[POSE_LENGTH];
            Debug.Log("Expected packet length: " + control.Length.ToString() + "Actual Value: " + (POSE_LENGTH * 4).ToString());
            // Any other size is rejected whole; no partial decode is attempted.
            if( (POSE_LENGTH * 4) == control.Length )
            {
                Array.Copy(control, timestamp, STAMP_LENGTH);
                timestamp_valid = true;
                for(int i = 0; i < POSE_LENGTH; ++i)
                {
                    // Float i starts at byte 4*i and is read in the machine's byte order, so
                    // amplitudeChange (index 2) comes from bytes 8 to 11.
                    control_vector[i] = BitConverter.ToSingle(control,4*i);
                }
                Debug.Log("UDP data recived");
            }
            else
            {
                Debug.Log("Failed to read a pose from UDP data");
                return null;
            }
            return control_vector;
        }
        Debug.Log("UDP client not available");
        return null;
    }


    
    // Start is called before the first frame update
    void Start()
    {

        // find the game objects that need changing
        rb_upper_leg_link = GameObject.Find("rb_upper_leg_link");
        // Each leg is looked up by its exact object name. If one is missing, Find returns null and
        // the GetComponent call throws, so the scene must hold all eight links, each with a
        // RoboDogControl.
        rb_upper_leg_linkScript = rb_upper_leg_link.GetComponent<RoboDogControl>();
        lb_upper_leg_link = GameObject.Find("lb_upper_leg_link");
        lb_upper_leg_linkScript = lb_upper_leg_link.GetComponent<RoboDogControl>();
        rf_upper_leg_link = GameObject.Find("rf_upper_leg_link");
        rf_upper_leg_linkScript = rf_upper_leg_link.GetComponent<RoboDogControl>();
        lf_upper_leg_link = GameObject.Find("lf_upper_leg_link");
        lf_upper_leg_linkScript = lf_upper_leg_link.GetComponent<RoboDogControl>();
        rb_lower_leg_link = GameObject.Find("rb_lower_leg_link");
        rb_lower_leg_linkScript = rb_lower_leg_link.GetComponent<RoboDogControl>();
        lb_lower_leg_link = GameObject.Find("lb_lower_leg_link");
        lb_lower_leg_linkScript = lb_lower_leg_link.GetComponent<RoboDogControl>();
        rf_lower_leg_link = GameObject.Find("rf_lower_leg_link");
        rf_lower_leg_linkScript = rf_lower_leg_link.GetComponent<RoboDogControl>();
        lf_lower_leg_link = GameObject.Find("lf_lower_leg_link");
        lf_lower_leg_linkScript = lf_lower_leg_link.GetComponent<RoboDogControl>();

        Connect();
        timestamp = new byte[0];
        timestamp_valid = false;
    }

    void OnDestroy()
    {
        udp_client?.Close();
    }

    // Update is called once per frame
    void Update()
    {
        //grab inputs

        float[] received = GrabControl();
        // Without a new command the leg scripts keep their last parameters, so the gait carries on
        // unchanged.
        if (received == null)
        {
            return;
        }
        inputs_ = received;
        phase = inputs_[0];
        skewPhase = inputs_[1];
        amplitudeChange = inputs_[2];
        amplitudeChangeBackOnly = inputs_[3];
        frequency = inputs_[4];

        // inputs are coming in as degrees!!

        // robo dog

        // right back upper leg
        rb_upper_leg_linkScript.phase = ((phase - skewPhase)* Mathf.PI) / 180;
        // Both links of a leg share one phase, converted from degrees to radians. Hind legs use
        // phase minus or plus skew, and front legs use the negation. For example, phase 90 and
        // skew 30 give rb 60° ≈ 1.047, lb 120° ≈ 2.094, rf −1.047 and lf −2.094.
        rb_lower_leg_linkScript.phase = ((phase - skewPhase) * Mathf.PI) / 180;

        // left back
        lb_upper_leg_linkScript.phase = (phase + skewPhase) * Mathf.PI / 180;
        lb_lower_leg_linkScript.phase = (phase + skewPhase) * Mathf.PI / 180;

        // right front
        rf_upper_leg_linkScript.phase = - (phase - skewPhase) * Mathf.PI / 180;
        rf_lower_leg_linkScript.phase = - (phase - skewPhase )* Mathf.PI / 180;

        // left front
        lf_upper_leg_linkScript.phase = - (phase + skewPhase) * Mathf.PI / 180;
        lf_lower_leg_linkScript.phase = - (phase + skewPhase) * Mathf.PI / 180;

        // Amplitude

        // right hind leg
        rb_upper_leg_linkScript.amplitude = 10 + amplitudeChange + amplitudeChangeBackOnly;
        // Each value is the sine amplitude in RoboDogControl's target offset +
        // amplitude*sin(frequency*t + phase). amplitudeChange widens upper and lower swings with
        // opposite signs, and the back-only term is added to hind legs alone. For example, 2 and 4
        // give upper 16 and lower −16.
        rb_lower_leg_linkScript.amplitude = -18 - amplitudeChange + amplitudeChangeBackOnly;

        // left hind leg
        lb_upper_leg_linkScript.amplitude = 10 + amplitudeChange + amplitudeChangeBackOnly;
        lb_lower_leg_linkScript.amplitude = -18 - amplitudeChange + amplitudeChangeBackOnly;

        // right front leg
        rf_upper_leg_linkScript.amplitude = 10 + amplitudeChange;
        // Front lower links start from −25 rather than −18 and ignore the back-only term, so
        // amplitudeChange 2 gives the front upper 12 and lower −27.
        rf_lower_leg_linkScript.amplitude = -25 - amplitudeChange;

        // left front leg
        lf_upper_leg_linkScript.amplitude = 10 + amplitudeChange;
        lf_lower_leg_linkScript.amplitude = -25 - amplitudeChange;


        // Offset

        // right hind leg
        rb_upper_leg_linkScript.offset = 15 + amplitudeChange*1.5f + amplitudeChangeBackOnly/2;
        // Offsets shift the centre of each swing by 1.5 times amplitudeChange, plus half the
        // back-only term on hind legs. For example, 2 and 4 give upper 20 and lower −36.
        rb_lower_leg_linkScript.offset = - 35 - amplitudeChange * 1.5f + amplitudeChangeBackOnly/2;

        // left hind leg
        lb_upper_leg_linkScript.offset = 15 + amplitudeChange * 1.5f + amplitudeChangeBackOnly/ 2;
        lb_lower_leg_linkScript.offset = - 35 - amplitudeChange * 1.5f + amplitudeChangeBackOnly / 2;

        // right front leg
        rf_upper_leg_linkScript.offset = 15 + amplitudeChange * 1.5f;
        // With amplitudeChange 2 the front offsets come to 18 and −38.
        rf_lower_leg_linkScript.offset = - 35 - amplitudeChange * 1.5f;

        // left front leg
        lf_upper_leg_linkScript.offset = 15 + amplitudeChange * 1.5f;
        lf_lower_leg_linkScript.offset = - 35 - amplitudeChange * 1.5f;


        // frequency 

        // right hind leg
        rb_upper_leg_linkScript.frequency = frequency;
        // Frequency is passed unscaled; RoboDogControl multiplies it by Time.time inside the sine,
        // so it acts in radians per second.
        rb_lower_leg_linkScript.frequency = frequency;

        // left hind leg
        lb_upper_leg_linkScript.frequency = frequency;
        lb_lower_leg_linkScript.frequency = frequency;

        // right front leg
        rf_upper_leg_linkScript.frequency = frequency;
        rf_lower_leg_linkScript.frequency = frequency;

        // left front leg
        lf_upper_leg_linkScript.frequency = frequency;
        lf_lower_leg_linkScript.frequency = frequency;



    }
}
