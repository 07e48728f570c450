/*
 * Spins this object about its own z axis at 1000 degrees per second, opposite to PropellersRotate.
 */
using System.Net.NetworkInformation;
using UnityEngine;

public class PropellersRotateInv : MonoBehaviour
{
    private float rotationAmount = 1000f;
    void Update()
    {
        transform.Rotate(Vector3.forward, -rotationAmount * Time.deltaTime);
    }
}
