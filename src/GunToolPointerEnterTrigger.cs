/*
 * Forwards each gun-tool pointer enter on this object to its Trigger event.
 */
using UnityEngine;

public class GunToolPointerEnterTrigger : DollyEventTrigger, IGunToolPointerEnterHandler
{
    public virtual void OnGunToolPointerEnter(DollyPointerEventData eventData)
    {
        Trigger.Invoke(eventData);
    }
}
