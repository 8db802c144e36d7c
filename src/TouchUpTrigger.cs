/*
 * Forwards each touch up event on this object to its Trigger event.
 */
using UnityEngine;

public class TouchUpTrigger : DollyEventTrigger, ITouchUpHandler
{
    public virtual void OnTouchUp(DollyPointerEventData eventData)
    {
        Trigger.Invoke(eventData);
    }
}
