/*
 * Forwards Unity EventSystem pointer exit on this object to its PointerUnityEvent Trigger.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class PointerExitTrigger : UnityEventTrigger, IPointerExitHandler
{
    public virtual void OnPointerExit(PointerEventData eventData)
    {
        Trigger.Invoke(eventData);
    }
}
