/*
 * Forwards each touch drag event on this object to its Trigger event.
 */
using UnityEngine;

public class TouchDragTrigger : DollyEventTrigger, ITouchDragHandler
{
    public virtual void OnTouchDrag(DollyPointerEventData eventData)
    {
        Trigger.Invoke(eventData);
    }
}
