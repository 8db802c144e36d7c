/*
 * Fires OnStare when gaze stays on the object for _stareDuration seconds. Gaze entry starts a
 * timer coroutine and exit stops it, so a broken stare never fires. The wait is built on the first
 * stare and reused, so later changes to _stareDuration do not apply.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Events;

public class OnStareTrigger : MonoBehaviour, IGazeEnterHandler, IGazeExitHandler
{
	[SerializeField] private float _stareDuration = 3f;

	private WaitForSeconds _wait;
	private Coroutine _stareCoroutine;

	public UnityEvent OnStare;

	public void OnGazeEnter(DollyGazeEventData eventData)
	{
		_stareCoroutine = StartCoroutine(CheckStare());
	}

	public void OnGazeExit(DollyGazeEventData eventData)
	{
		if (_stareCoroutine != null)
		{
			StopCoroutine(_stareCoroutine);
			_stareCoroutine = null;
		}
	}

	private IEnumerator CheckStare()
	{
		if (_wait == null)
		{
			_wait = new WaitForSeconds(_stareDuration);
		}

		yield return _wait;

		_stareCoroutine = null;
		OnStare.Invoke();
	}
}
