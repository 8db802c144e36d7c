/*
 * Forwards Unity EventSystem pointer clicks on this object to its PointerUnityEvent Trigger.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class PointerClickTrigger : UnityEventTrigger, IPointerClickHandler 
{
    public virtual void OnPointerClick(PointerEventData eventData)
    {
        Trigger.Invoke(eventData);
    }
}
