/*
 * Spins this object about its own z axis at 1000 degrees per second, independent of frame rate.
 */
using System.Net.NetworkInformation;
using UnityEngine;

public class PropellersRotate : MonoBehaviour
{
    private float rotationAmount = 1000f;
    void Update()
    {
        transform.Rotate(Vector3.forward, rotationAmount * Time.deltaTime);
    }
}
