/*
 * Fires Trigger once the pointer has stayed over the object longer than _hoverTriggerTime seconds.
 * Enter starts a frame-counting coroutine and exit stops it, so leaving early cancels the trigger.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;

public class PointerHoveringTrigger : UnityEventTrigger, IPointerEnterHandler, IPointerExitHandler
{
    public float _hoverTriggerTime;

    Coroutine _hoveringRoutine;

    public void OnPointerEnter(PointerEventData eventData)
    {
        // Re-entering restarts the count instead of running two timers at once.
        if(_hoveringRoutine != null)
        {
            StopCoroutine(_hoveringRoutine);
            _hoveringRoutine = null;
        }

        _hoveringRoutine = StartCoroutine(HoveringRoutine(eventData));
    }

    IEnumerator HoveringRoutine(PointerEventData eventData)
    {
        // The loop sums frame deltas. For example, with 0.5 and 0.2-second frames, the time goes
        // 0, 0.2, 0.4, 0.6, so after three yields Trigger fires. With zero, it still waits one
        // frame.
        for (float hoveringTime = 0.0f; hoveringTime <= _hoverTriggerTime; hoveringTime += Time.deltaTime)
        {
            yield return null;
        }

        Trigger.Invoke(eventData);
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        if (_hoveringRoutine != null)
        {
            StopCoroutine(_hoveringRoutine);
            _hoveringRoutine = null;
        }
    }
}
