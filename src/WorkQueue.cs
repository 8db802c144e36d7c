/*
 * Runs queued actions on a MonoBehaviour's coroutine, which runs on Unity's main thread, so code
 * on any thread can hand work to it. OnEnable must be called to start the loop, and OnDisable
 * stops it. Enqueue waits for the lock.
 */
using System;
using UnityEngine;

public class WorkQueue
{
    private Coroutine _workCoroutine;
    private readonly ConcurrentQueue<Action> _queue = new ConcurrentQueue<Action>();

    public void OnEnable(MonoBehaviour mb)
    {
        _workCoroutine = mb.StartCoroutine(DoWorkRoutine());
    }

    public void OnDisable(MonoBehaviour mb)
    {
        if(_workCoroutine != null)
        {
            mb.StopCoroutine(_workCoroutine);
            _workCoroutine = null;
        }
    }

    public void Enqueue(Action action)
    {
        _queue.BlockingEnqueue(action);
    }

    private System.Collections.IEnumerator DoWorkRoutine()
    {
        while(true)
        {
            int count;
            // Drains the queue each frame while the lock can be taken at once. If TryCount or
            // TryDequeue fails, the remaining actions wait for the next frame.
            while (_queue.TryCount(out count) && count > 0)
            {
                Action action;
                if (!_queue.TryDequeue(out action))
                {
                    break;
                }

                action();
            }

            yield return null;
        }
    }
}
