/*
 * Forwards each app-button down event on this object to its Trigger event.
 */
using UnityEngine;

public class AppButtonDownTrigger : DollyEventTrigger, IAppButtonDownHandler
{
    public virtual void OnAppButtonDown(DollyPointerEventData eventData)
    {
        Trigger.Invoke(eventData);
    }
}
