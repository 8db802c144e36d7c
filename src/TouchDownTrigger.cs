/*
 * Forwards each touch down event on this object to its Trigger event.
 */
using UnityEngine;

public class TouchDownTrigger : DollyEventTrigger, ITouchDownHandler
{
    public virtual void OnTouchDown(DollyPointerEventData eventData)
    {
        Trigger.Invoke(eventData);
    }
}
