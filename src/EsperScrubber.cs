/*
 * Moves a PlaybackAnimation's time each frame by a signed scrub speed. Reaching the end either
 * removes the tool or pauses, and reaching zero while moving either plays or pauses. Load binds a
 * build container and a start time. Enabling starts the per-frame loop and may first rewind to
 * zero with the controls locked until it arrives. Subclasses supply Play, Pause and the controller
 * lock, and change speed through ChangeScrubSpeed, which raises SpeedChanged.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Syritro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Serialization;

[Serializable]
public class SpeedChangedUnityEvent : UnityEvent<float, float>{}

public abstract class EsperScrubber : SelectionTool
{
	#region Public Vars

	[FormerlySerializedAs("_scrubEnabled")]
	public UnityEvent StartScrubbing;

	[FormerlySerializedAs("_scrubDisabled")]
	public UnityEvent StopScrubbing;
	
	public UnityEvent BeginRewind;

	public UnityEvent RewindComplete;

	public SpeedChangedUnityEvent SpeedChanged;

	public event Action Loaded;

	public event Action Unloaded;
	#endregion

	#region Private Vars

	[SerializeField]
	private PlaybackAnimation _animController;

	[SerializeField]
	private float _startAnimationTime;

	[SerializeField] 
	private bool _rewindToBeginningOnLoad;

	[SerializeField] 
	private bool _oneTimeRewind = true;

	[SerializeField] 
	private bool _autoPlay = true;

	[SerializeField] 
	private bool _autoExit = true;

	[SerializeField]
	private AnimationCurve _rewindSpeedCurve;

	private Coroutine _scrubLoopRoutine;
	protected EsperBuildContainer _esperBuildContainer;
	private int _numRewinds;
	protected bool _forwardEnabled;
	protected bool _rewindEnabled;
	#endregion

	#region Accessors

	public EsperBuildContainer CurrentEsperContainer { get { return _esperBuildContainer; } }

	public float TimeInTimeline
	{
		get; 
		private set;
	}

	/// <summary>
	/// True whenever the animation time is above zero, meaning there is still time to rewind.
	/// </summary>
	public bool RewindEnabled
	{
		get
		{
			return _animController.AnimationTime > 0.0f;
		}
	}

	public float ScrubSpeed
	{
		get;
		private set;
	}

	#endregion

	#region Esper Tool Interface

	protected override IEnumerator OnEnableRoutine()
	{
		yield return StartCoroutine(base.OnEnableRoutine());
		StartScrubLoop();

		if(_rewindToBeginningOnLoad)
		{
			// With _oneTimeRewind set, the rewind repeats on each enable until one has run to
			// completion, since _numRewinds only grows at the end of WaitUntilRewindComplete.
			if(!_oneTimeRewind || _numRewinds < 1)
			{
				// Use the speed set in the rewind curve at the start time to set the initial rewind speed and animate to beginning
				float rewindSpeed = -_rewindSpeedCurve.Evaluate(_animController.AnimationTime);
				// Example: if the curve gives 2 at the current time, the scrub speed becomes -2
				// and stays there until UpdateScrub reaches zero.
				ChangeScrubSpeed(rewindSpeed);
				StartCoroutine(WaitUntilRewindComplete());
			}
		}
	}

	protected override void OnDisable ()
	{
		base.OnDisable();
		StopScrubLoop();
	}

	protected virtual void ForwardSetEnabled(bool enable)
	{
		_forwardEnabled = enable;
	}

	protected virtual void RewindSetEnabled(bool enable)
	{
		_rewindEnabled = enable;
	}


	private void UpdateScrub()
	{
		// Time advances by speed times frame time, e.g. a speed of -0.5 at 0.02 s per frame moves
		// back 0.01 each frame; nothing clamps it, so it can step past either end.
		_animController.AnimationTime += ScrubSpeed * Time.deltaTime;
		_animController.TimeScale = ScrubSpeed;
		TimeInTimeline = _animController.AnimationTime;

		// Stop when end is reached
		if (_animController.AnimationTime >= _animController.AnimationLength)
		{
			// Only a moving timeline triggers exit or pause; forward input is disabled at the end
			// regardless.
			if(ScrubSpeed != 0.0f)
			{
				if(_autoExit)
				{
					Syritro.App_Base<DollyApp>.Instance.ToolStack.RemoveTool(this);
				}
				else
				{
					Pause();
				}
			}
			ForwardSetEnabled(false);
		}
		else
		{
			if (!_forwardEnabled)
			{
				ForwardSetEnabled(true);
			}
		}
		// At or below zero a moving timeline switches to play or pause, which is also what ends a
		// rewind started by OnEnableRoutine.
		if (_animController.AnimationTime <= 0.0f)
		{
			if(ScrubSpeed != 0.0f)
			{
				if(_autoPlay)
				{
					Play();
				}
				else
				{
					Pause();
				}
			}
			RewindSetEnabled(false);
		}
		else
		{
			if (!_rewindEnabled)
			{
				RewindSetEnabled(true);
			}
		}
	}

	protected virtual bool ChangeScrubSpeed(float newSpeed)
	{
		//Have to use Mathf.Approximately due to float precision issues
		if (Mathf.Approximately(newSpeed, ScrubSpeed))
		{
			return false;
		}

		// Listeners receive the previous speed first, before ScrubSpeed is updated; an
		// approximately equal speed returns false and raises nothing.
		SpeedChanged.Invoke(ScrubSpeed, newSpeed);
		ScrubSpeed = newSpeed;

		return true;
	}

	public virtual void Load(EsperBuildContainer esperBuildContainer, float? startAnimationTimeOverride = null)
	{
		_esperBuildContainer = esperBuildContainer;
		_animController.TargetObject = esperBuildContainer.gameObject;
		// A null override falls back to the serialized _startAnimationTime.
		_animController.AnimationTime = startAnimationTimeOverride == null ? _startAnimationTime : startAnimationTimeOverride.Value;

		if (Loaded != null)
		{
			Loaded();
		}
	}
	
	private IEnumerator WaitUntilRewindComplete()
	{
		BeginRewind.Invoke();

		DisableControllerLaser();
		DisableEsperController();

		// Polls once per frame; UpdateScrub moves the time, so this ends only after the scrub loop
		// has carried it to zero or below.
		while (_animController.AnimationTime > 0.0f)
		{
			yield return null;
		}

		EnableEsperController();
		EnableControllerLaser();

		++_numRewinds;

		RewindComplete.Invoke();
	}

	public virtual void Unload()
	{
		_esperBuildContainer = null;

		if (Unloaded != null)
		{
			Unloaded();
		}
	}

	#endregion

	protected void InvokeStartScrubbing()
	{
		StartScrubbing.Invoke();

		if (_esperBuildContainer != null)
		{
			_esperBuildContainer.OnScrubEnabled();
		}	
	}

	protected void InvokeStopScrubbing()
	{
		StopScrubbing.Invoke();

		if (_esperBuildContainer != null)
		{
			_esperBuildContainer.OnScrubDisabled();
		}
	}

	#region Scrubbing Methods
	
	private void StartScrubLoop()
	{
		_scrubLoopRoutine = StartCoroutine(UpdateScrubberLoop());
	}

	private void StopScrubLoop()
	{
		if (_scrubLoopRoutine != null)
		{
			StopCoroutine(_scrubLoopRoutine);
		}
	}

	private IEnumerator UpdateScrubberLoop()
	{
		while (true)
		{
			UpdateScrub();
			yield return null;
		}
	}
	
	#endregion

	#region Tool Input

	protected abstract void Pause();
	protected abstract void Play();

	#endregion
	
	#region Controller Visual Stuff

	protected abstract void DisableEsperController();
	protected abstract void EnableEsperController();

	#endregion
}
