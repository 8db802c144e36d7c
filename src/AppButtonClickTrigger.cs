/*
 * Forwards each app-button click on this object to its Trigger event.
 */
using UnityEngine;

public class AppButtonClickTrigger : DollyEventTrigger, IAppButtonClickHandler 
{
    public virtual void OnAppButtonClick(DollyPointerEventData eventData)
    {
        Trigger.Invoke(eventData);
    }
}
