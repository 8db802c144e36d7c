/*
 * Waits for the app to report ready, then subscribes to the global app-button click event and
 * relays each click to the AppClick UnityEvent. It unsubscribes again when destroyed.
 */
using System.Collections;
using Syritro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

public class ExampleSceneEventHandler : MonoBehaviour
{
    public UnityEvent AppClick;

    private IEnumerator Start()
    {
        // The singleton's GlobalEventHandler is only touched after App.IsReady completes.
        yield return StartCoroutine(App.IsReady());
        App_Base<DollyApp>.Instance.GlobalEventHandler.AppButtonClick += OnAppButtonClick;
    }

    private void OnDestroy()
    {
        App_Base<DollyApp>.Instance.GlobalEventHandler.AppButtonClick -= OnAppButtonClick;
    }

    public bool OnAppButtonClick(PointerEventData eventData)
    {
        AppClick.Invoke();
        return true;
    }
}
