/*
 * Turns swipes from the app's input module into UnityEvents bound in the inspector. It subscribes
 * once the app reports ready and unsubscribes on destroy.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using Syritro;
public class SwipeListener : MonoBehaviour {
    public UnityEvent AnySwipe;
    public UnityEvent SwipeLeft;
    public UnityEvent SwipeRight;
    public UnityEvent SwipeUp;
    public UnityEvent SwipeDown;

    private IEnumerator Start()
    {
        // Waits for the app before reaching into its input module.
        yield return App.IsReady();
        DollyApp.Instance.InputModule.Impl.SwipeDetector.OnSwipe += OnSwipe;
    }

    private void OnDestroy()
    {
        // Skips unsubscribing when the app instance is already gone.
        if (DollyApp.Instance != null)
        {
            DollyApp.Instance.InputModule.Impl.SwipeDetector.OnSwipe -= OnSwipe;
        }
    }

    private void OnSwipe(Vector2 direction) {
        // Every swipe fires AnySwipe first, then at most one direction event.
        AnySwipe.Invoke();
        // Only exact unit axis vectors match, so any other direction fires AnySwipe alone.
        if (direction == Vector2.left) {
            SwipeLeft.Invoke();
        } else if (direction == Vector2.right) {
            SwipeRight.Invoke();
        } else if (direction == Vector2.up) {
            SwipeUp.Invoke();
        } else if (direction == Vector2.down) {
            SwipeDown.Invoke();
        }
    }
}
