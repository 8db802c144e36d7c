/*
 * Forwards each pointer long-press event on this object to its Trigger event.
 */
using UnityEngine;

public class PointerLongPressTrigger : DollyEventTrigger, IPointerLongPressHandler
{
    public virtual void OnPointerLongPress(DollyPointerEventData eventData)
    {
        Trigger.Invoke(eventData);
    }
}
