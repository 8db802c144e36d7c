/*
 * Forwards each swipe event on this object to its Trigger event.
 */
using UnityEngine;

public class SwipeTrigger : DollyEventTrigger, ISwipeHandler
{
    public virtual void OnSwipe(DollyPointerEventData eventData)
    {
        Trigger.Invoke(eventData);
    }
}
