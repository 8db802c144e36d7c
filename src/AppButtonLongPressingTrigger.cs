/*
 * Relays app-button long-press notifications by invoking Trigger with the received event data.
 */
using UnityEngine;

public class AppButtonLongPressingTrigger : DollyEventTrigger, IAppButtonLongPressingHandler
{
    public virtual void OnAppButtonLongPressing(DollyPointerEventData eventData)
    {
        Trigger.Invoke(eventData);
    }
}
