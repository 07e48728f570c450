using System.Net.NetworkInformation;
using UnityEngine;

/// <summary>
/// Drives one joint along a fixed cosine between -45 and -15 with no outside input.
/// </summary>
public class RoboDogControl2 : MonoBehaviour
{
    private ArticulationBody articulation;

    // Start is called before the first frame update
    void Start()
    {

        articulation = GetComponent<ArticulationBody>();

    }

    // Update is called once per frame
    void FixedUpdate()
    {
        
	    // The drive struct must be written back after editing for the target to take hold.
	    ArticulationDrive drive = articulation.xDrive; 

        drive.target = -30-15*Mathf.Cos(10 * Time.time);
        
        
        articulation.xDrive = drive;

    }
}
