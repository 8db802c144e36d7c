/*
 * Forwards each pointer long-pressing callback on this object to its Trigger event.
 */
using UnityEngine;

public class PointerLongPressingTrigger : DollyEventTrigger, IPointerLongPressingHandler
{
    public virtual void OnPointerLongPressing(DollyPointerEventData eventData)
    {
        Trigger.Invoke(eventData);
    }
}
