/*
 * Forwards Unity EventSystem pointer enter on this object to its PointerUnityEvent Trigger.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class PointerEnterTrigger : UnityEventTrigger, IPointerEnterHandler
{
    public virtual void OnPointerEnter(PointerEventData eventData)
    {
        Trigger.Invoke(eventData);
    }
}
