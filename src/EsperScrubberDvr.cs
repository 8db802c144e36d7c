/*
 * Maps the base scrubber onto a five-step speed dial that controller buttons drive while the
 * controller points up; otherwise clicks go to normal selection. Left and right clicks step along
 * a linked list of speed levels, and the top button toggles between play and pause. Each accepted
 * step turns the meter hand and raises start or stop scrubbing when leaving or entering pause.
 * Button availability follows the base scrubber's end checks, and the controller lock during a
 * rewind blanks the dial visuals.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

public class EsperScrubberDvr : EsperScrubber
{
	/// <summary>
	/// Meter hand angles paired with the dial speeds built in Start.
	/// </summary>
	private const float FAST_REWIND_METER_ANGLE = 32.4f;
	private const float REWIND_METER_ANGLE = 15.95f;
	private const float FAST_FORWARD_METER_ANGLE = -16.3f;
	private const float PLAY_METER_ANGLE = -33.25f;

	[SerializeField] 
	private EsperToolController _esperToolControllerPrefab;
	
	[SerializeField] 
	private DollyGvrLaserPointer _laserPointerPrefab;

	private sealed class MeterLevel
	{
		public float ScrubSpeed;
		public float MeterHandAngle;

		public MeterLevel(float scrubSpeed, float meterHandAngle)
		{
			ScrubSpeed = scrubSpeed;
			MeterHandAngle = meterHandAngle;
		}
	}

	private LinkedList<MeterLevel> _meterData;
	private LinkedListNode<MeterLevel> _currentMeterLevelNode;

	/// <summary>
	/// Play and pause are held as fields, the same node objects later inserted into the list, so
	/// comparing references against them identifies those levels.
	/// </summary>
	private readonly LinkedListNode<MeterLevel> _playMeterLevelNode = new LinkedListNode<MeterLevel>(new MeterLevel(1.0f, PLAY_METER_ANGLE));
	private readonly LinkedListNode<MeterLevel> _pauseMeterLevelNode = new LinkedListNode<MeterLevel>(new MeterLevel(0.0f, 0.0f));

	private EsperToolController _esperToolControllerInstance = null;
	private bool _scrubInputEnabled = true;

	private void Start()
	{
		// The order from first to last is -1, -0.5, 0, 0.5, 1, so Previous steps toward faster
		// rewind and Next toward play; the dial starts at pause.
		_meterData = new LinkedList<MeterLevel>();
		_meterData.AddLast(new MeterLevel(-1.0f, FAST_REWIND_METER_ANGLE));
		_meterData.AddLast(new MeterLevel(-0.5f, REWIND_METER_ANGLE));

		_meterData.AddLast(_pauseMeterLevelNode);

		_meterData.AddLast(new MeterLevel(0.5f, FAST_FORWARD_METER_ANGLE));
		_meterData.AddLast(_playMeterLevelNode);

		_currentMeterLevelNode = _pauseMeterLevelNode;
	}

	protected override void OnEnable()
	{
		base.OnEnable();
		RewindComplete.AddListener(OnRewindComplete);
	}

	protected override void OnDisable()
	{
		base.OnDisable();
		RewindComplete.RemoveListener(OnRewindComplete);
	}

	private void OnRewindComplete()
	{
		// After the locked rewind, visuals and laser are refreshed to match whichever way the
		// controller now points.
		if (_controllerPointingUpTrigger.IsPointingUp)
		{
			OnPointingUp();
		}
		else
		{
			OnStopPointingUp();
		}
	}

	#region Pointing UI Dome

	protected override void OnPointingUp()
	{
		if (_scrubInputEnabled)
		{
			UpdateVisuals();
			DisableControllerLaser();
		}
	}

	protected override void OnStopPointingUp()
	{
		if (_scrubInputEnabled)
		{
			UpdateVisuals();
			EnableControllerLaser();
		}
	}

	protected override void HandleClick(ButtonType button, DollyPointerEventData eventData)
	{
		// Clicks only reach the dial while pointing up; otherwise the base tool handles them.
		if (_controllerPointingUpTrigger.IsPointingUp)
		{
			HandleScrubberClick(button, eventData);
		}
		else
		{
			base.HandleClick(button, eventData);
		}
	}

	private void HandleScrubberClick(ButtonType button, DollyPointerEventData eventData)
	{
		switch (button)
		{
			case ButtonType.Left:
				// Left is refused at time zero and right at the end, following RewindEnabled and
				// _forwardEnabled.
				if (_scrubInputEnabled && RewindEnabled)
				{
					DecreaseSpeed();
				}

				// The event is consumed even when the step is refused, so the click never falls
				// through to selection.
				eventData.Use();
				break;
			case ButtonType.Right:
				if (_scrubInputEnabled && _forwardEnabled)
				{
					IncreaseSpeed();
				}

				eventData.Use();
				break;
			case ButtonType.Top:
				if (_scrubInputEnabled)
				{
					PlayPause();
				}

				eventData.Use();
				break;
		}
	}
	
	private void DecreaseSpeed()
	{
		// At the fast-rewind end there is no Previous, so the dial stays where it is.
		if (_currentMeterLevelNode.Previous != null)
		{
			ChangeScrubSpeed(_currentMeterLevelNode.Previous);
		}
	}

	private void IncreaseSpeed()
	{
		if (_currentMeterLevelNode.Next != null)
		{
			ChangeScrubSpeed(_currentMeterLevelNode.Next);
		}
	}

	private void Rewind()
	{
		if (_currentMeterLevelNode.Previous != null)
		{
			if(_currentMeterLevelNode.Value.ScrubSpeed > 0.0f)
			{
				ChangeScrubSpeed(_pauseMeterLevelNode);
			}
			else
			{
				ChangeScrubSpeed(_currentMeterLevelNode.Previous);
			}
		}
	}

	private void Forward()
	{
		if (_currentMeterLevelNode.Next != null)
		{
			if(_currentMeterLevelNode.Value.ScrubSpeed < 0.0f)
			{
				ChangeScrubSpeed(_pauseMeterLevelNode);
			}
			else
			{
				ChangeScrubSpeed(_currentMeterLevelNode.Next);
			}
		}
	}

	private void PlayPause()
	{
		// Any level other than pause, including rewind, counts as playing and is paused.
		if (_currentMeterLevelNode == _pauseMeterLevelNode)
		{
			Play();
		}
		else
		{
			Pause();
		}
	}

	protected override void ForwardSetEnabled(bool enable)
	{
		base.ForwardSetEnabled(enable);

		if (_esperToolControllerInstance != null)
		{
			_esperToolControllerInstance.RightButtonSetEnabled(enable);
		}
	}

	protected override void RewindSetEnabled(bool enable)
	{
		base.RewindSetEnabled(enable);

		if (_esperToolControllerInstance != null)
		{
			_esperToolControllerInstance.LeftButtonSetEnabled(enable);
		}
	}

	protected override void Play()
	{
		ChangeScrubSpeed(_playMeterLevelNode);
	}

	protected override void Pause()
	{
		ChangeScrubSpeed(_pauseMeterLevelNode);
	}
	
	private void ChangeScrubSpeed(LinkedListNode<MeterLevel> newMeterLevelNode)
	{
		// The node is stored before the speed check, so the current node is updated even when the
		// speed matches and nothing else runs.
		LinkedListNode<MeterLevel> lastMeterLevelNode = _currentMeterLevelNode;
		_currentMeterLevelNode = newMeterLevelNode;
		if (ChangeScrubSpeed(newMeterLevelNode.Value.ScrubSpeed))
		{
			if (_esperToolControllerInstance != null)
			{
				_esperToolControllerInstance.SetMeterHandRotation(newMeterLevelNode.Value.MeterHandAngle);
			}

			// Example: pause to 0.5 raises start scrubbing, 0.5 back to pause raises stop, and a
			// jump from -0.5 straight to play through Play raises neither.
			if (lastMeterLevelNode == _pauseMeterLevelNode)
			{
				InvokeStartScrubbing();
			}

			if (_currentMeterLevelNode == _pauseMeterLevelNode)
			{
				InvokeStopScrubbing();
			}
		}
	}

	#endregion

	#region Tool Input

	protected override void HandleTouch(ButtonType button, DollyPointerEventData eventData)
	{
		// Handle setting style data and executing on-screen animations
		if (_esperToolControllerInstance != null)
		{
			// Passes the base tool's current touch and press flags along with the button.
			_esperToolControllerInstance.OnTouch(button, _isTouching, _isPressing);
		}
	}
	
	#endregion

	protected override GvrControllerVisual CreateControllerInstance()
	{
		// The instance is kept so speed, button and visual-state updates can reach it; each of
		// those calls skips it while it is null.
		_esperToolControllerInstance = Instantiate(_esperToolControllerPrefab);
		return _esperToolControllerInstance;
	}

	protected override DollyGvrLaserPointer CreateLaserInstance()
	{
		return Instantiate(_laserPointerPrefab);
	}

	/// <summary>
	/// Unloading resets the dial to pause, which also raises StopScrubbing if the timeline was
	/// moving, before the scrubber raises Unloaded.
	/// </summary>
	public override void Unload()
	{
		ChangeScrubSpeed(_pauseMeterLevelNode);
		base.Unload();
	}

	protected override void DisableEsperController()
	{
		// Clearing this flag makes every dial click and pointing change do nothing until
		// EnableEsperController runs.
		_scrubInputEnabled = false;

		if (_esperToolControllerInstance != null)
		{
			_esperToolControllerInstance.AllButtonsSetActive(false);
			_esperToolControllerInstance.AllButtonsSetEnabled(false);
		}

		//If we're pointing up, change the color to visually denote that we can't scrub
		UpdateVisuals();
	}

	protected override void EnableEsperController()
	{
		_scrubInputEnabled = true;

		if (_esperToolControllerInstance != null)
		{
			_esperToolControllerInstance.AllButtonsSetActive(true);
			_esperToolControllerInstance.AllButtonsSetEnabled(true);
		}

		//If we're pointing up, change the color to visually denote that we can scrub
		UpdateVisuals();
	}

	private void UpdateVisuals()
	{
		if (_esperToolControllerInstance != null)
		{
			if (!_scrubInputEnabled)
			{
				// Off takes priority over pointing direction, so a locked controller shows no dial
				// and no disk.
				_esperToolControllerInstance.SetVisualState(EsperToolController.EsperVisualState.Off);
			}
			else if (_controllerPointingUpTrigger.IsPointingUp)
			{
				_esperToolControllerInstance.SetVisualState(EsperToolController.EsperVisualState.Scrub);
			}
			else
			{
				_esperToolControllerInstance.SetVisualState(EsperToolController.EsperVisualState.Select);
			}
		}
	}
}
