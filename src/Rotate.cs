/*
 * Spins the object each frame around RotationAxis, at Speed degrees per second.
 */
using UnityEngine;

public class Rotate : MonoBehaviour
{
    public Vector3 RotationAxis;
    public float Speed = 1f;

    private void Update()
    {
        transform.Rotate(RotationAxis, Speed * Time.deltaTime);
    }
}
