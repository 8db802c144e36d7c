/*
 * Turns swipes into eased rotations of _rotationAngle degrees about world up (horizontal) or world
 * right (vertical). Each enabled axis can be flipped. A new swipe stops the running rotation and
 * starts from the current, possibly partial, orientation. Example: angle 90 and a right swipe
 * targets 90° about up from where the object stands.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;

public class RotatableObject : MonoBehaviour, ISwipeHandler
{
	[SerializeField] private float _rotationAngle;
	[SerializeField] private AnimationCurve _animationCurve;
	[SerializeField] private bool _vertical;
	[SerializeField] private bool _horizontal;

	[SerializeField] private float _rotateTime;

	[SerializeField] private bool _inverseVertical;
	[SerializeField] private bool _inverseHorizontal;

	private Coroutine _rotateCoroutine;
	private Transform _transform;

	private void Awake()
	{
		_transform = transform;
	}

	public void OnSwipe(DollyPointerEventData eventData)
	{
		if (_rotateCoroutine != null)
		{
			StopCoroutine(_rotateCoroutine);
		}

		var targetRotation = GetTargetRotation(eventData.Swipe);

		_rotateCoroutine = StartCoroutine(Rotate(targetRotation));
	}

	/// <summary>
	/// Swipes are compared with the exact unit vectors, so any other value, or a disabled axis,
	/// returns the current rotation. Pre-multiplying applies the angle about world axes, not local
	/// ones.
	/// </summary>
	private Quaternion GetTargetRotation(Vector2 swipe)
	{
		Quaternion targetRotation = _transform.rotation;

		int horizontalInverse = _inverseHorizontal ? -1 : 1;
		if (_horizontal)
		{
			if (swipe == Vector2.left)
			{
				targetRotation =
					Quaternion.AngleAxis(_rotationAngle * -1, Vector3.up * horizontalInverse) * _transform.rotation;
			}
			else if (swipe == Vector2.right)
			{
				targetRotation = Quaternion.AngleAxis(_rotationAngle, Vector3.up * horizontalInverse) * _transform.rotation;
			}
		}

		int verticalInverse = _inverseVertical ? -1 : 1;
		if (_vertical)
		{
			if (swipe == Vector2.up)
			{
				targetRotation =
					Quaternion.AngleAxis(_rotationAngle, Vector3.right * verticalInverse) * _transform.rotation;
			}
			else if (swipe == Vector2.down)
			{
				targetRotation =
					Quaternion.AngleAxis(_rotationAngle * -1, Vector3.right * verticalInverse) * _transform.rotation;
			}
		}

		return targetRotation;
	}

	/// <summary>
	/// The percentage is clamped, so the last frame evaluates the curve at 1. Example: 0.5 s with
	/// 0.2 s frames gives 0.4, 0.8, 1.0. A _rotateTime of zero or less skips the loop.
	/// </summary>
	private IEnumerator Rotate(Quaternion targetRotation)
	{
		Quaternion startRotation = _transform.rotation;
		float currentTime = 0f;

		while (currentTime < _rotateTime)
		{
			currentTime += Time.deltaTime;
			float percent = Mathf.Clamp01(currentTime / _rotateTime);
			float t = _animationCurve.Evaluate(percent);
			_transform.rotation = Quaternion.Slerp(startRotation, targetRotation, t);

			yield return null;
		}

		_rotateCoroutine = null;
	}
}
