using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Owns the single Esper build container and turns the Esper tool on and off by going through the
/// tool stack, so that activation always arrives via the ToolEnabled/ToolDisabled callbacks.
/// </summary>
public class EsperManager : MonoBehaviour
{
	[SerializeField]
	private EsperScrubber _esperScrubber;

	[SerializeField] 
	private EsperBuildContainer _esperPrefab = null;

	[SerializeField] 
	private UnityEvent _startEsperEvent = null;

	[SerializeField] 
	private UnityEvent _stopEsperEvent = null;

	private bool _esperEnabled;
	private EsperBuildContainer _esperBuildContainer = null;
	private float? _cachedScrubTime;

	private IEnumerator Start () 
	{
		// Wait for the app to load.
		yield return StartCoroutine(Syritro.App.IsReady());

		// Register to receive tool events.
		Syritro.App_Base<DollyApp>.Instance.ToolStack.ToolEnabled += OnToolEnabled;
		Syritro.App_Base<DollyApp>.Instance.ToolStack.ToolDisabled += OnToolDisabled;

		// The container is created once here and kept inactive; enabling only reactivates it, so
		// it is never re-instantiated per session.
		InstantiateEsperPrefab();
		_esperBuildContainer.gameObject.SetActive(false);
	}

	void OnDestroy()
	{
		// Unregister from tool events.
		if (Syritro.App_Base<DollyApp>.Instance != null)
		{
			Syritro.App_Base<DollyApp>.Instance.ToolStack.ToolEnabled -= OnToolEnabled;
			Syritro.App_Base<DollyApp>.Instance.ToolStack.ToolDisabled -= OnToolDisabled;
		}
	}

	/// <summary>
	/// Only asks the tool stack to switch tools; the actual state change happens in InternalEnable
	/// when ToolEnabled fires for the scrubber.
	/// </summary>
	public void EnableEsper()
	{
		// Guard against double activation
		if (_esperEnabled)
		{
			return;
		}

		//This check is added in order to let the EsperManager to work when used in DollyEsperTest scene. 
		if (Syritro.App_Base<DollyApp>.Instance != null)
		{
			// This will trigger the internal activation logic
			Syritro.App_Base<DollyApp>.Instance.ToolStack.SetCurrentTool(_esperScrubber);
		}
	}

	/// <summary>
	/// Order matters: the container must be active and started before the scrubber loads it,
	/// because Load points the animation controller at the container's game object.
	/// </summary>
	private void InternalEnable()
	{
		_esperEnabled = true;
		_startEsperEvent.Invoke();
		_esperBuildContainer.gameObject.SetActive(true);
		_esperBuildContainer.StartEsper();
		_esperScrubber.Load(_esperBuildContainer, _cachedScrubTime);
	}

	/// <summary>
	/// Like EnableEsper, this only removes the tool; InternalDisable runs from the ToolDisabled
	/// callback.
	/// </summary>
	public void DisableEsper()
	{
		// Guard against double de-activation
		if (!_esperEnabled)
		{
			return;
		}

		//This check is added in order to let the EsperManager to work when used in DollyEsperTest scene. 
		if (Syritro.App_Base<DollyApp>.Instance != null)
		{
			// This will trigger the internal deactivation logic
			Syritro.App_Base<DollyApp>.Instance.ToolStack.RemoveTool(_esperScrubber);
		}
	}
	
	private void InternalDisable()
	{
		_esperEnabled = false;
		_esperBuildContainer.StopEsper();
		_esperBuildContainer.gameObject.SetActive(false);
		_stopEsperEvent.Invoke();
		// Assigning 0 makes the cached time non-null, so the next Load starts at time 0 rather
		// than at the scrubber's configured start time.
		_cachedScrubTime = 0;
		_esperScrubber.Unload();
	}

	/// <summary>
	/// Fires for every tool change on the stack, so anything other than the Esper scrubber is
	/// ignored.
	/// </summary>
	private void OnToolEnabled(PlayerTool tool)
	{
		// We are only interested in the change with Esper enabled.
		if (tool != _esperScrubber)
		{
			return;
		}

		// Perform the activation logic.
		InternalEnable();
	}

	private void OnToolDisabled(PlayerTool tool)
	{
		// We are only interested in the change with Esper disabled.
		if (tool != _esperScrubber)
		{
			return;
		}

		// Perform the deactivation logic.
		InternalDisable();
	}
	
	#region Esper Prefab

	/// <summary>
	/// If instantiation throws, the exception is logged and the container stays null, so the
	/// SetActive call in Start would then fail.
	/// </summary>
	private void InstantiateEsperPrefab()
	{
		Syritro.Log.AssertNotNull(_esperPrefab, "EsperPrefab is null in EsperManager");

		// Instantiate Esper object
		try
		{
			_esperBuildContainer = Instantiate(_esperPrefab);
			_esperBuildContainer.name = _esperPrefab.name;
		}
		catch (Exception e)
		{
			Syritro.Log.Exception(Tag.Esper, e);
		}
	}

	private void DestroyEsperPrefab()
	{
		if (_esperBuildContainer != null && _esperBuildContainer.gameObject != null)
		{
			Destroy(_esperBuildContainer.gameObject);
		}
	}

	#endregion
}
