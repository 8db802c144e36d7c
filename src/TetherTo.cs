/*
 * Captures the world-space offset from _tetherTransform in Awake and keeps it every Update;
 * rotation is not followed. Example: object (0,1,0) and tether (0,0,0) keep the object 1 above the
 * tether.
 */
using UnityEngine;

public class TetherTo : MonoBehaviour
{
	[SerializeField] private Transform _tetherTransform;
	private Transform _transform;
	private Vector3 _offset;

	private void Awake()
	{
		_transform = transform;
		_offset = _transform.position - _tetherTransform.position;
	}

	private void Update()
	{
		_transform.position = _tetherTransform.position + _offset;
	}
}
