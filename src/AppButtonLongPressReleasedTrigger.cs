/*
 * Forwards each app-button long-press release on this object to its Trigger event, unchanged.
 */
using UnityEngine;

public class AppButtonLongPressReleasedTrigger : DollyEventTrigger, IAppButtonLongPressReleasedHandler
{
    public virtual void OnAppButtonLongPressReleased(DollyPointerEventData eventData)
    {
        Trigger.Invoke(eventData);
    }
}
