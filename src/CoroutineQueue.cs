/*
 * Runs routines one at a time on the owner MonoBehaviour: a single driver coroutine starts each
 * dequeued routine and waits for it to finish before taking the next.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CoroutineQueue
{
	private MonoBehaviour _owner;
	private Coroutine _internalCoroutine;
	private Queue<IEnumerator> _routines = new Queue<IEnumerator>();

	public CoroutineQueue(MonoBehaviour coroutineOwner)
	{
		_owner = coroutineOwner;
	}

	public void EnqueueRoutine(IEnumerator routine)
	{
		_routines.Enqueue(routine);

		// Run internal coroutien if it's not already running
		if (_internalCoroutine == null)
		{
			_internalCoroutine = _owner.StartCoroutine(Process());
		}
	}

	private IEnumerator Process()
	{
		while (_routines.Count > 0)
		{
			yield return _owner.StartCoroutine(_routines.Dequeue());
		}

		// Cleared so that a later enqueue starts a new driver.
		_internalCoroutine = null;
	}
}
