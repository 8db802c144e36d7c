/*
 * Each frame, turns this object so it faces the same way as the main camera and shares the
 * camera's up direction.
 */
using UnityEngine;

public class CameraFacingBillboard : MonoBehaviour
{
	void Update()
	{
		transform.LookAt(transform.position + Camera.main.transform.rotation * Vector3.forward,
						 Camera.main.transform.rotation * Vector3.up);
	}
}
