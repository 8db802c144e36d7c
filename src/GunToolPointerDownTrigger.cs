/*
 * Forwards each gun-tool pointer down on this object to its Trigger event.
 */
using UnityEngine;

public class GunToolPointerDownTrigger : DollyEventTrigger, IGunToolPointerDownHandler
{
    public virtual void OnGunToolPointerDown(DollyPointerEventData eventData)
    {
        Trigger.Invoke(eventData);
    }
}
