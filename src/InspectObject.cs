/*
 * On an app-button click, raises Inspected or NotInspected depending on IsInspected, which only
 * outside code sets.
 */
using UnityEngine;
using UnityEngine.Events;

public class InspectObject : MonoBehaviour, IAppButtonClickHandler
{
    public UnityEvent NotInspected;
    public UnityEvent Inspected;
    public bool IsInspected { get; set; } = false;

    public void OnAppButtonClick(DollyPointerEventData eventData)
    {
        if(IsInspected) {
            Inspected.Invoke();
        } else {
            NotInspected.Invoke();
        }
    }
}
