/*
 * Each interface is a handler type that ExecuteEvents can find on a component. When an event is
 * sent with ExecuteHierarchy, the search starts at the given object and climbs its parents to the
 * first component that implements the interface, then calls its method with the shared event data.
 * The gaze handlers take DollyGazeEventData and the rest take DollyPointerEventData. The pointer
 * and app-button long presses follow one pattern, all sent to the object hit at the press: a
 * "pressing" call on each held frame, one long press when the hold time is reached, and a release
 * after any held frame.
 */
using UnityEngine.EventSystems;

/// <summary>
/// Handlers of the controller's events beyond Unity's standard pointer events, dispatched by
/// DollyGvrPointerInputModule like the standard ones.
/// </summary>
public interface IPointerLongPressHandler : IEventSystemHandler
{
    /// <summary>
    /// Called once per press, on the frame the held time reaches the long-press time; from then on
    /// the release no longer counts as a click.
    /// </summary>
    void OnPointerLongPress(DollyPointerEventData eventData);
}

public interface IPointerLongPressingHandler : IEventSystemHandler
{
    /// <summary>
    /// Called on every frame the click button stays held after its down frame, up to and including
    /// the frame the long press fires.
    /// </summary>
    void OnPointerLongPressing(DollyPointerEventData eventData);
}

public interface IPointerLongPressReleasedHandler : IEventSystemHandler
{
    void OnPointerLongPressReleased(DollyPointerEventData eventData);
}

public interface IAppButtonDownHandler : IEventSystemHandler
{
    void OnAppButtonDown(DollyPointerEventData eventData);
}

public interface IAppButtonUpHandler : IEventSystemHandler
{
    void OnAppButtonUp(DollyPointerEventData eventData);
}

public interface IAppButtonLongPressHandler : IEventSystemHandler
{
    void OnAppButtonLongPress(DollyPointerEventData eventData);
}

public interface IAppButtonLongPressingHandler : IEventSystemHandler
{
    void OnAppButtonLongPressing(DollyPointerEventData eventData);
}

public interface IAppButtonLongPressReleasedHandler : IEventSystemHandler
{
    void OnAppButtonLongPressReleased(DollyPointerEventData eventData);
}

public interface ISwipeHandler : IEventSystemHandler
{
    void OnSwipe(DollyPointerEventData eventData);
}

public interface IGazeEnterHandler : IEventSystemHandler
{
    /// <summary>
    /// Gaze comes from a physics raycast along the main camera's forward, so only objects with
    /// colliders receive it.
    /// </summary>
    void OnGazeEnter(DollyGazeEventData eventData);
}

public interface IGazeExitHandler : IEventSystemHandler
{
    void OnGazeExit(DollyGazeEventData eventData);
}

public interface IGazingHandler : IEventSystemHandler
{
    void OnGazing(DollyGazeEventData eventData);
}

public interface IInventoryObjectSelectedPointerClickHandler : IEventSystemHandler
{
    void OnInventoryObjectSelectedPointerClick(DollyPointerEventData eventData);
}

public interface IInventoryObjectSelectedPointerEnterHandler : IEventSystemHandler
{
    void OnInventoryObjectSelectedPointerEnter(DollyPointerEventData eventData);
}

public interface IInventoryObjectSelectedPointerExitHandler : IEventSystemHandler
{
    void OnInventoryObjectSelectedPointerExit(DollyPointerEventData eventData);
}

public interface IVKToolPointerDownHandler : IEventSystemHandler
{
    void OnVKToolPointerDown(DollyPointerEventData eventData);
}

public interface IVKToolPointerEnterHandler : IEventSystemHandler
{
    void OnVKToolPointerEnter(DollyPointerEventData eventData);
}

public interface IVKToolPointerExitHandler : IEventSystemHandler
{
    void OnVKToolPointerExit(DollyPointerEventData eventData);
}
