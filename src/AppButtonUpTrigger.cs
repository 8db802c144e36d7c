/*
 * Forwards each app-button up event on this object to its Trigger event.
 */
using UnityEngine;

public class AppButtonUpTrigger : DollyEventTrigger, IAppButtonUpHandler
{
    public virtual void OnAppButtonUp(DollyPointerEventData eventData)
    {
        Trigger.Invoke(eventData);
    }
}
