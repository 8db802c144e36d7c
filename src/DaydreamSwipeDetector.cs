/*
 * Turns per-frame touch input into four-way swipe events. The caller feeds Process every frame
 * with touch-down and touch-up flags and the current touch position. A down records the start
 * point and time, and positions are tracked while the touch is held. The following up triggers one
 * check of distance, speed and direction. A swipe that passes the check raises OnSwipe with a unit
 * vector pointing right, left, up or down.
 */
using System;

using UnityEngine;

public class DaydreamSwipeDetector
{
	public event Action<Vector2> OnSwipe;

	private bool _isTrackingSwipe;

	private bool _isCheckingSwipe;

	private Vector2 _startPosition;

	private Vector2 _endPosition;

	private float _swipeStartTime;

	private float _swipeAngleRange;

	private float _minSwipeDist;

	private float _minSwipeVelocity;

	public DaydreamSwipeDetector (float swipeAngleRange, float minSwipeDist, float minSwipeVelocity)
	{
		_swipeAngleRange = swipeAngleRange;
		_minSwipeDist = minSwipeDist;
		_minSwipeVelocity = minSwipeVelocity;
	}

	/// <summary>
	/// Call once per frame. If down and up both arrive in the same call, only the down is handled,
	/// because of the else-if.
	/// </summary>
	public void Process (bool touchDown, bool touchUp, Vector2 touchPos)
	{
		if (touchDown) {
			_isTrackingSwipe = true;
			_startPosition = touchPos;
			_swipeStartTime  = Time.time;
		} else if (touchUp) {
			_isTrackingSwipe = false;
			_isCheckingSwipe = true;
		}
	
		// On the touch-up call tracking has already been cleared, so the end point is the last
		// position seen while the touch was held, not the position passed with the up.
		if (_isTrackingSwipe) {
			_endPosition = touchPos;
		}
	
		if (_isCheckingSwipe) {
			_isCheckingSwipe = false;
			// Speed is in touch-position units per second. Example: moving 0.6 in 0.2 s gives 3.
			float swipeTime = Time.time - _swipeStartTime;
			Vector2 swipeVector = _endPosition - _startPosition;
			float dist = swipeVector.magnitude;
			float swipeVelocity = dist / swipeTime;
		
			if (swipeVelocity > _minSwipeVelocity && dist > _minSwipeDist) {
				swipeVector.Normalize();
				// Acos of the dot with a unit axis gives the angle to that axis, from 0 to 180
				// degrees. Example: a swipe along (1,1) gives 45 degrees. With a range of 50 that
				// counts as right. With a range of 30 neither the horizontal nor the vertical test
				// passes, so no event fires.
				float angleOfSwipe = Vector2.Dot(swipeVector, Vector2.right);
				angleOfSwipe = Mathf.Acos(angleOfSwipe) * Mathf.Rad2Deg;
				if (angleOfSwipe < _swipeAngleRange) {
					OnSwipeRight ();
				} else if (180 - angleOfSwipe < _swipeAngleRange) {
					OnSwipeLeft();
				} else {
					// Reached only when the swipe is not near horizontal; the same angle test is
					// repeated against the up axis.
					angleOfSwipe = Vector2.Dot(swipeVector, Vector2.up);
					angleOfSwipe = Mathf.Acos(angleOfSwipe) * Mathf.Rad2Deg;
					if (angleOfSwipe < _swipeAngleRange) {
						OnSwipeTop();
					} else if (180 - angleOfSwipe < _swipeAngleRange) {
						OnSwipeBottom();
					}
				}
			}
		}
	}

	private void OnSwipeLeft()
	{
		if (OnSwipe != null) {
			OnSwipe(Vector2.left);
		}
	}

	private void OnSwipeRight()
	{
		if (OnSwipe != null) {
			OnSwipe(Vector2.right);
		}
	}

	private void OnSwipeTop()
	{
		if (OnSwipe != null) {
			OnSwipe(Vector2.up);
		}
	}

	private void OnSwipeBottom()
	{
		if (OnSwipe != null) {
			OnSwipe(Vector2.down);
		}

	}
}
