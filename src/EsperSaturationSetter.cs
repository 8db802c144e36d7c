/*
 * Drives global material saturation from the scrubber's events: 0 while scrubbing, 0.33 when
 * scrubbing stops or a container loads, and 1.0 after unload. Each change is skipped when no app
 * instance exists.
 */
using Syritro;
using UnityEngine;

[RequireComponent(typeof(EsperScrubber))]
public class EsperSaturationSetter : MonoBehaviour
{
	[SerializeField]
	protected EsperScrubber _esperScrubber;

	/// <summary>
	/// Subscribes here and unsubscribes in OnDisable, so _esperScrubber must already be assigned
	/// when the component is enabled.
	/// </summary>
	protected virtual void OnEnable()
	{
		_esperScrubber.StartScrubbing.AddListener(OnStartScrubbing);
		_esperScrubber.StopScrubbing.AddListener(OnStopScrubbing);
		_esperScrubber.Loaded += OnLoaded;
		_esperScrubber.Unloaded += OnUnloaded;
	}

	protected virtual void OnDisable()
	{
		_esperScrubber.StartScrubbing.RemoveListener(OnStartScrubbing);
		_esperScrubber.StopScrubbing.RemoveListener(OnStopScrubbing);
		_esperScrubber.Loaded -= OnLoaded;
		_esperScrubber.Unloaded -= OnUnloaded;
	}

	protected virtual void OnStartScrubbing()
	{
		if (Syritro.App_Base<DollyApp>.Instance != null)
		{
			Syritro.App_Base<DollyApp>.Instance.MaterialManager.SetSaturation(0.0f);
		}
	}

	protected virtual void OnStopScrubbing()
	{
		if (Syritro.App_Base<DollyApp>.Instance != null)
		{
			Syritro.App_Base<DollyApp>.Instance.MaterialManager.SetSaturation(0.33f);
		}
	}

	private void OnLoaded()
	{
		if (Syritro.App_Base<DollyApp>.Instance != null)
		{
			Syritro.App_Base<DollyApp>.Instance.MaterialManager.SetSaturation(0.33f);
		}
	}

	/// <summary>
	/// Unloading restores full saturation, undoing the 0.33 set on load.
	/// </summary>
	private void OnUnloaded()
	{
		if (Syritro.App_Base<DollyApp>.Instance != null)
		{
			Syritro.App_Base<DollyApp>.Instance.MaterialManager.SetSaturation(1.0f);
		}
	}
}
