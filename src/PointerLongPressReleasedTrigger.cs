/*
 * Forwards each pointer long-press release on this object to its Trigger event.
 */
using UnityEngine;

public class PointerLongPressReleasedTrigger : DollyEventTrigger, IPointerLongPressReleasedHandler
{
    public virtual void OnPointerLongPressReleased(DollyPointerEventData eventData)
    {
        Trigger.Invoke(eventData);
    }
}
