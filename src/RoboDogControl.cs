using System.Net.NetworkInformation;
using UnityEngine;

/// <summary>
/// Drives one joint's x target along offset + amplitude * sin(frequency * t + phase), with the
/// values set by MainController.
/// </summary>
public class RoboDogControl : MonoBehaviour
{
    public float offset;
    public float frequency;
    public float amplitude;
    public float phase;
    private ArticulationBody articulation;
    

    // Start is called before the first frame update
    void Start()
    {

        articulation = GetComponent<ArticulationBody>();

    }

    // Update is called once per frame
    void FixedUpdate()
    {
        
	    // ArticulationDrive is a struct, so it is copied, edited, and written back; changing the
	    // copy alone has no effect.
	    ArticulationDrive drive = articulation.xDrive; 

        // Uses absolute Time.time, so changing frequency mid-run also jumps the current point in
        // the sine wave.
        drive.target = offset + amplitude * Mathf.Sin(frequency * Time.time + phase);
        
        
        articulation.xDrive = drive;

    }
}
