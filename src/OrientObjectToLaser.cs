/*
 * Each LateUpdate, after Update has moved the parent, points this object along the parent's
 * forward with world up and then applies the Euler offset converted once in Awake; a parent is
 * required.
 */
using UnityEngine;

public class OrientObjectToLaser : MonoBehaviour
{
	[SerializeField] private Vector3 _rotationOffset;
	private Quaternion _rotationOffsetQuaternion;
	private Transform _transform;

	private void Awake()
	{
		_transform = transform;
		_rotationOffsetQuaternion = Quaternion.Euler(_rotationOffset);
	}

	private void LateUpdate()
	{
		_transform.rotation = Quaternion.LookRotation(_transform.parent.forward, Vector3.up) * _rotationOffsetQuaternion;
	}
}
