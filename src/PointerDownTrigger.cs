/*
 * Forwards Unity EventSystem pointer down on this object to its PointerUnityEvent Trigger.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class PointerDownTrigger : UnityEventTrigger, IPointerDownHandler
{
    public virtual void OnPointerDown(PointerEventData eventData)
    {
        Trigger.Invoke(eventData);
    }
}
