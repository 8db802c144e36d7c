/*
 * Forwards each app-button long-press event on this object to its Trigger event.
 */
using UnityEngine;

public class AppButtonLongPressTrigger : DollyEventTrigger, IAppButtonLongPressHandler
{
    public virtual void OnAppButtonLongPress(DollyPointerEventData eventData)
    {
        Trigger.Invoke(eventData);
    }
}
