/*
 * Controller visual showing either a speed meter with a hand or one of two disks, chosen by
 * SetVisualState. The hand's angle is first mapped through _clampAngles.ClosestFloat and then set
 * as its z rotation, in local or world space depending on _orientWithController. Each visual
 * update places the meter maxMeterDistance ahead plus an offset and, unless it follows the
 * controller, faces it along the controller's forward with world up.
 */
using System.Collections.Generic;
using UnityEngine;

public class EsperToolController : QuadButtonControllerVisual
{
	public enum EsperVisualState
	{
		Off,
		Scrub,
		Select
	}

	[SerializeField]
	private Vector3 _rotationOffset = Vector3.zero;
	private Quaternion _rotationOffsetQuaternion;

	[SerializeField]
	private Vector3 _positionOffset = Vector3.zero;
	[SerializeField]
	private bool _orientWithController = false;
	[Range(0.0f, 10.0f)]
	public float maxMeterDistance = 2.5f;

	[SerializeField]
	private GameObject _meter;
	[SerializeField]
	private GameObject _hand;
	[SerializeField]
	private GameObject _scrubDisk;
	[SerializeField]
	private GameObject _selectDisk;

	[SerializeField]
	private List<float> _clampAngles;
	
	private Transform _transform;
	private Transform _handTransform;
	private Transform _meterTransform;

	protected override void Awake()
	{
		base.Awake();
		
		_transform = transform;
		_handTransform = _hand.transform;
		_meterTransform = _meter.transform;

		// Converted once here, so later edits to _rotationOffset are not picked up.
		_rotationOffsetQuaternion = Quaternion.Euler(_rotationOffset);
	}

	public void SetVisualState(EsperVisualState visualState)
	{
		switch (visualState)
		{
			case EsperVisualState.Off:
				_meter.SetActive(false);
				_hand.SetActive(false);
				_selectDisk.SetActive(false);
				_scrubDisk.SetActive(false);
				break;
			case EsperVisualState.Scrub:
				_meter.SetActive(true);
				_hand.SetActive(true);
				_selectDisk.SetActive(false);
				_scrubDisk.SetActive(true);
				break;
			case EsperVisualState.Select:
				_meter.SetActive(false);
				_hand.SetActive(false);
				_selectDisk.SetActive(true);
				_scrubDisk.SetActive(false);
				break;
		}
	}

	public void SetMeterHandRotation(float angle)
	{
        angle =_clampAngles.ClosestFloat(angle);
		
		if (_orientWithController)
		{
			// Only z is replaced; the existing x and y rotation is kept.
			Vector3 localEulerAngles = _handTransform.localRotation.eulerAngles;
			localEulerAngles.z = angle;
			_handTransform.localRotation = Quaternion.Euler (localEulerAngles);
		}
		else
		{
            Vector3 eulerAngles = _handTransform.rotation.eulerAngles;
            eulerAngles.z = angle;
			_handTransform.rotation = Quaternion.Euler (eulerAngles);
		}
	}

	public override void OnVisualUpdate(bool updateImmediately = false)
	{
		if (_meter != null)
		{
			if (_meterTransform != null)
			{
				// maxMeterDistance is added to the z offset, e.g. 2.5 with an offset of (0, 0.1,
				// 0.5) gives (0, 0.1, 3.0).
				_meterTransform.localPosition = new Vector3(_positionOffset.x, _positionOffset.y, maxMeterDistance + _positionOffset.z);

				if(!_orientWithController)
				{
					// The offset is multiplied in after the look rotation, so it rotates in the
					// meter's own frame.
					_meterTransform.rotation = Quaternion.LookRotation (_transform.forward, Vector3.up) * _rotationOffsetQuaternion;
				}
			}
		}
	}
}
