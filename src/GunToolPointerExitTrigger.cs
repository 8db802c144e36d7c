/*
 * Forwards each gun-tool pointer exit on this object to its Trigger event.
 */
using UnityEngine;

public class GunToolPointerExitTrigger : DollyEventTrigger, IGunToolPointerExitHandler
{
    public virtual void OnGunToolPointerExit(DollyPointerEventData eventData)
    {
        Trigger.Invoke(eventData);
    }
}
