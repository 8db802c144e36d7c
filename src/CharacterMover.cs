/*
 * Drives a character by sampling clips by hand instead of running the Animator. Awake captures the
 * Animator's default clip, disables the Animator, precomputes a curve of normalized forward speed
 * over that clip and collects the skeleton's transforms. Each Update advances a local time and
 * samples the movement clip on this object. It then blends the Character's stand pose toward its
 * walk pose by the curve value and keeps the skeleton under the mover.
 */
using System.Collections.Generic;
using UnityEngine;

public class CharacterMover : MonoBehaviour
{
	public GameObject Character;
	public Transform CharacterSkel;
	public AnimationClip WalkAnim;
	public AnimationClip StandAnim;
	public float WalkPlaybackSpeed = 1;
	public float StandPlaybackSpeed = 1;
	private Animator _movementAnimator;
	private AnimatorClipInfo _movementClipInfo;
	private AnimationClip _movementClip;
	private AnimationCurve _speedCurve = new AnimationCurve();

	private float _localTime;
	public float LocalTime { get => _localTime; set => _localTime = value; }
	private bool _isPaused;
	public bool Paused { get => _isPaused; set => _isPaused = value; }
	public float AnimLength => _movementClip.length;
	private List<Transform> _animNodes = new List<Transform>();

	void Awake()
	{
		_movementAnimator = GetComponent<Animator>();

		// Reads the clip playing on layer 0 before the animator is disabled; the animator has not
		// evaluated yet in Awake, so it is evaluated once first to enter its default state.
		_movementAnimator.Update(0);
		var clips = _movementAnimator.GetCurrentAnimatorClipInfo(0);
		if (clips.Length > 0)
		{
			_movementClipInfo = clips[0];
			_movementClip = _movementClipInfo.clip;
		}

		_movementAnimator.enabled = false;

		// The curve gets one key per 0.1 s of clip time, so a 1 s clip yields about ten keys.
		float dt = .1f;
		for (float t = 0; t < _movementClip.length; t += dt)
		{
			float speed = EvaluateMoveSpeed(_movementClip, gameObject, t, dt);

			var key = new Keyframe();
			key.tangentMode = 2;
			key.time = t;
			key.value = speed;
            _speedCurve.AddKey(key);
		}

		GetAllAnimNodes(CharacterSkel, ref _animNodes);
	}

	/// <summary>
	/// Depth-first pre-order walk that includes the root; the fixed order lets Update match saved
	/// stand poses to nodes by index.
	/// </summary>
	void GetAllAnimNodes(Transform node, ref List<Transform> animNodes)
	{
		animNodes.Add(node);

		for (int i = 0, count = node.childCount; i < count; i++)
		{
			GetAllAnimNodes(node.GetChild(i), ref animNodes);
		}
	}

	float EvaluateMoveSpeed(AnimationClip clip, GameObject moveObj, float time, float dt)
	{
		// Sampling leaves the transform at the sampled pose, so each call measures movement since
		// the previous sample.
		Vector3 prev = transform.position;
		clip.SampleAnimation(moveObj, time);
		Vector3 delta = transform.position - prev;

		Vector3 dir = delta / dt;
		// Forward local speed is halved and clamped: 1.2 units/s gives 0.6, 2 or more gives 1, and
		// backward motion gives 0.
		return Mathf.Clamp01(transform.InverseTransformDirection(dir).z / 2);
	}

	void Update()
	{
		_localTime += !_isPaused ? Time.deltaTime : 0;
		_localTime = Mathf.Clamp(_localTime, 0, _movementClip.length);

		// Clamp returns the exact bounds, so equality works here; time 0 also pauses, so the mover
		// starts paused until Paused is cleared.
		if (_localTime == _movementClip.length || _localTime == 0)
		{
			_isPaused = true;
		}

		_movementClip.SampleAnimation(gameObject, _localTime);
		float speedModifier = _speedCurve.Evaluate(_localTime);
		
		Vector3[] standRotations = new Vector3[_animNodes.Count];
		Vector3[] standPositions = new Vector3[_animNodes.Count];

		StandAnim.SampleAnimation(Character, (_localTime * StandPlaybackSpeed) % StandAnim.length);
		for (int i = 0; i < _animNodes.Count; i++)
		{
			standRotations[i] = _animNodes[i].localEulerAngles;
			standPositions[i] = _animNodes[i].localPosition;
		}

		WalkAnim.SampleAnimation(Character, (_localTime * WalkPlaybackSpeed) % WalkAnim.length);
		for (int i = 0; i < _animNodes.Count; i++)
		{
			// A weight of 0 keeps the stand pose and 1 keeps the walk pose.
			_animNodes[i].localRotation = Quaternion.Lerp(Quaternion.Euler(standRotations[i]), _animNodes[i].localRotation, speedModifier);
			_animNodes[i].localPosition = Vector3.Lerp(standPositions[i], _animNodes[i].localPosition, speedModifier);
		}

		// The skeleton follows the mover horizontally but keeps its own height.
		CharacterSkel.position = new Vector3(transform.position.x, CharacterSkel.position.y, transform.position.z);
	}
}
