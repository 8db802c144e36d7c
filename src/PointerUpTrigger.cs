/*
 * Forwards Unity EventSystem pointer up on this object to its PointerUnityEvent Trigger.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class PointerUpTrigger : UnityEventTrigger, IPointerUpHandler
{
    public virtual void OnPointerUp(PointerEventData eventData)
    {
        Trigger.Invoke(eventData);
    }
}
