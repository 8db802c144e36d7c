/*
 * Maps seven app-button and touch handler interfaces to parameterless UnityEvents, so scene wiring
 * can react without reading event data. Each handler ignores its DollyPointerEventData and invokes
 * the matching field: down, up, click and long press for the app button, and down, drag and up for
 * touch.
 */
using UnityEngine;
using UnityEngine.Events;

public class ExampleGvrButtonListener : MonoBehaviour, IAppButtonUpHandler, IAppButtonClickHandler, IAppButtonLongPressHandler, IAppButtonDownHandler, ITouchDownHandler, ITouchUpHandler, ITouchDragHandler
{
    /// <summary>
    /// There is one serialized UnityEvent per handled callback, and listeners are wired in the
    /// Inspector. No app-button long-press-release event is handled here.
    /// </summary>
    public UnityEvent AppDown;
    public UnityEvent AppUp;
    public UnityEvent AppClick;
    public UnityEvent AppLongPress;
    public UnityEvent TouchDown;
    public UnityEvent TouchDrag;
    public UnityEvent TouchUp;

    #region IAppButtonUpHandler

    public void OnAppButtonUp(DollyPointerEventData eventData)
    {
        AppUp.Invoke();
    }

    #endregion

    #region IAppButtonClickHandler

    public void OnAppButtonClick(DollyPointerEventData eventData)
    {
        AppClick.Invoke();
    }

    #endregion

    #region IAppButtonLongPressHandler

    public void OnAppButtonLongPress(DollyPointerEventData eventData)
    {
        AppLongPress.Invoke();
    }

    #endregion

    #region IAppButtonDownHandler

    public void OnAppButtonDown(DollyPointerEventData eventData)
    {
        AppDown.Invoke();
    }

    #endregion

    #region ITouchDownHandler

    public void OnTouchDown(DollyPointerEventData eventData)
    {
        TouchDown.Invoke();
    }

    #endregion

    #region ITouchUpHandler

    public void OnTouchUp(DollyPointerEventData eventData)
    {
        TouchUp.Invoke();
    }

    #endregion

    #region ITouchDragHandler

    public void OnTouchDrag(DollyPointerEventData eventData)
    {
        TouchDrag.Invoke();
    }

    #endregion
}
