/*
 * Runs once a frame in a fixed order: cast, hover, click button, app button, touch, then gaze.
 * _pointerData carries the laser's raycast, the hover target, the click button's press state and
 * the touch position. _appData keeps a separate press state for the app button but copies the
 * raycast, orientation and touch position from _pointerData, so it must run after the cast. Every
 * event goes through the executor, so the current tool sees it first. Swipes come back from the
 * swipe detector through OnSwipe.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// The work of DollyGvrPointerInputModule: the laser's raycast, the click button's press, click
/// and long press, the app button, the touchpad and its swipes, and the head's gaze.
/// </summary>
public class DollyGvrPointerInputModuleImpl
{
    /// <summary>
    /// When false, the cast returns nothing: the hover target becomes null, which sends an exit,
    /// and presses have no target.
    /// </summary>
    public bool RayCastEventsEnabled { get; set; } = true;
    public DaydreamSwipeDetector SwipeDetector { get; private set; }

    private readonly EventSystem _eventSystem;
    private readonly DollyGvrEventExecutor _executor;
    private readonly DollyPointerEventData _pointerData;
    /// <summary>
    /// The app button has its own data, so its flags and press target can run alongside a
    /// click-button press without overwriting it.
    /// </summary>
    private readonly DollyPointerEventData _appData;
    private readonly DollyGazeEventData _gazeData;
    private readonly List<RaycastResult> _results = new List<RaycastResult>();

    public DollyGvrPointerInputModuleImpl(EventSystem eventSystem, DollyGvrEventExecutor executor, float longPressTime,
        DaydreamSwipeDetector swipeDetector)
    {
        _eventSystem = eventSystem;
        _executor = executor;
        _pointerData = new DollyPointerEventData(eventSystem, longPressTime);
        _appData = new DollyPointerEventData(eventSystem, longPressTime);
        _gazeData = new DollyGazeEventData(eventSystem);
        SwipeDetector = swipeDetector;
        // Swipes arrive through this subscription rather than from Process directly.
        SwipeDetector.OnSwipe += OnSwipe;
    }

    public void Process()
    {
        // Hover runs before the press so a press is sent to the object just entered.
        var hit = CastPointer();
        ProcessHover(hit);
        ProcessPress(hit);
        ProcessAppButton(hit);
        ProcessTouch(hit);
        ProcessGaze();
    }

    private GameObject CastPointer()
    {
        _results.Clear();
        var pointer = DollyGvrPointerInputModule.Pointer;
        // A laser taken out of view, as a hidden tool's, casts nothing.
        if (RayCastEventsEnabled && pointer != null && pointer.isActiveAndEnabled)
        {
            // RaycastAll sorts its results, so the first entry is the nearest hit.
            _eventSystem.RaycastAll(_pointerData, _results);
        }
        // When nothing is hit, the default result has a null gameObject; the laser then stretches
        // to its maximum and hover exits.
        var raycast = _results.Count > 0 ? _results[0] : new RaycastResult();
        _pointerData.pointerCurrentRaycast = raycast;
        _pointerData.RaycastResultCache.Clear();
        _pointerData.RaycastResultCache.AddRange(_results);
        _pointerData.Orientation = GvrControllerInput.Orientation;
        if (pointer != null)
        {
            // The pointer is updated even when casting was skipped, so a disabled laser is drawn
            // at full length.
            pointer.OnPointerHover(raycast);
        }
        return raycast.gameObject;
    }

    private void ProcessHover(GameObject hit)
    {
        // Enter and exit fire only when the target changes; a frame that stays on nothing (null to
        // null) also returns here.
        if (hit == _pointerData.pointerEnter)
        {
            return;
        }
        if (_pointerData.pointerEnter != null)
        {
            _pointerData.Reset();
            // The exit is sent to the old target before pointerEnter is overwritten.
            _executor.ExecuteHierarchy(_pointerData.pointerEnter, _pointerData, ExecuteEvents.pointerExitHandler);
        }
        _pointerData.pointerEnter = hit;
        if (hit != null)
        {
            _pointerData.Reset();
            _executor.ExecuteHierarchy(hit, _pointerData, ExecuteEvents.pointerEnterHandler);
        }
    }

    private void ProcessPress(GameObject hit)
    {
        var data = _pointerData;
        if (GvrControllerInput.ClickButtonDown)
        {
            Press(data, hit);
            // If nothing took the down event, including when the tool used it and the executor
            // returned null, the click handler found from the hit becomes the press target, so the
            // release can still click.
            data.pointerPress = _executor.ExecuteHierarchy(hit, data, ExecuteEvents.pointerDownHandler)
                                ?? _executor.GetEventHandler<IPointerClickHandler>(hit);
        }
        else if (GvrControllerInput.ClickButton && data.eligibleForLongPress)
        {
            // The down frame takes the branch above, so holding starts on the next frame, and it
            // stops once the long press has cleared eligibleForLongPress.
            Hold<IPointerLongPressingHandler, IPointerLongPressHandler>(data,
                (h, d) => h.OnPointerLongPressing((DollyPointerEventData)d), (h, d) => h.OnPointerLongPress((DollyPointerEventData)d));
        }
        else if (GvrControllerInput.ClickButtonUp && data.eligibleForUp)
        {
            data.Reset();
            _executor.Execute(data.pointerPress, data, ExecuteEvents.pointerUpHandler);
            // This is computed before Release clears eligibleForClick. Pressing on A and releasing
            // over B makes no click, and neither does a press whose long press has fired.
            var click = data.eligibleForClick && data.pointerPress == _executor.GetEventHandler<IPointerClickHandler>(hit);
            Release<IPointerLongPressReleasedHandler>(data, (h, d) => h.OnPointerLongPressReleased((DollyPointerEventData)d));
            if (click)
            {
                data.Reset();
                _executor.Execute(data.pointerPress, data, ExecuteEvents.pointerClickHandler);
            }
            // Cleared so the next press starts without a target.
            data.pointerPress = null;
        }
    }

    private void ProcessAppButton(GameObject hit)
    {
        var data = _appData;
        // The app button's handlers see the same ray and orientation as the pointer events of this
        // frame.
        data.pointerCurrentRaycast = _pointerData.pointerCurrentRaycast;
        data.Orientation = _pointerData.Orientation;
        data.TouchPosition = _pointerData.TouchPosition;
        if (GvrControllerInput.AppButtonDown)
        {
            Press(data, hit);
            _executor.ExecuteHierarchy<IAppButtonDownHandler>(hit, data, (h, d) => h.OnAppButtonDown((DollyPointerEventData)d));
        }
        else if (GvrControllerInput.AppButton && data.eligibleForLongPress)
        {
            Hold<IAppButtonLongPressingHandler, IAppButtonLongPressHandler>(data,
                (h, d) => h.OnAppButtonLongPressing((DollyPointerEventData)d), (h, d) => h.OnAppButtonLongPress((DollyPointerEventData)d));
        }
        else if (GvrControllerInput.AppButtonUp && data.eligibleForUp)
        {
            // Both values are read before Release clears rawPointerPress and eligibleForClick.
            var pressed = data.rawPointerPress;
            var click = data.eligibleForClick;
            data.Reset();
            // Up and click go to the object pressed, with no check of what is under the laser now:
            // pressing on A and releasing over B still clicks A unless the long press fired.
            _executor.ExecuteHierarchy<IAppButtonUpHandler>(pressed, data, (h, d) => h.OnAppButtonUp((DollyPointerEventData)d));
            Release<IAppButtonLongPressReleasedHandler>(data, (h, d) => h.OnAppButtonLongPressReleased((DollyPointerEventData)d));
            if (click)
            {
                data.Reset();
                _executor.ExecuteHierarchy<IAppButtonClickHandler>(pressed, data, (h, d) => h.OnAppButtonClick((DollyPointerEventData)d));
            }
        }
    }

    /// <summary>
    /// A press may become a click, a long press, or both an up and a long press release.
    /// </summary>
    private static void Press(DollyPointerEventData data, GameObject hit)
    {
        data.Reset();
        data.rawPointerPress = hit;
        data.eligibleForClick = true;
        data.eligibleForUp = true;
        data.eligibleForLongPress = true;
        // The long-press release is armed only after Hold has run at least once.
        data.eligibleForLongPressRelease = false;
        data.CurrentLongPressTime = 0f;
    }

    /// <summary>
    /// While held, the long press fills up each frame; when it is full the long press fires once and
    /// the press no longer counts as a click.
    /// </summary>
    private void Hold<TPressing, TPress>(DollyPointerEventData data, ExecuteEvents.EventFunction<TPressing> pressing,
        ExecuteEvents.EventFunction<TPress> press) where TPressing : IEventSystemHandler where TPress : IEventSystemHandler
    {
        // With a long-press time of 1 at 60 frames per second, the long press fires after about 60
        // held frames.
        data.CurrentLongPressTime += Time.deltaTime;
        data.longPressing = true;
        data.eligibleForLongPressRelease = true;
        data.Reset();
        _executor.ExecuteHierarchy(data.rawPointerPress, data, pressing);
        // The long press then clears eligibleForLongPress, so Hold is not called again and the
        // rest of the hold sends nothing until the up.
        if (data.CurrentLongPressTime >= data.LongPressTime)
        {
            data.eligibleForLongPress = false;
            data.eligibleForClick = false;
            data.Reset();
            _executor.ExecuteHierarchy(data.rawPointerPress, data, press);
        }
    }

    private void Release<TReleased>(DollyPointerEventData data, ExecuteEvents.EventFunction<TReleased> released)
        where TReleased : IEventSystemHandler
    {
        // This is sent after any held frame, even when the long press never fired.
        if (data.eligibleForLongPressRelease)
        {
            data.Reset();
            _executor.ExecuteHierarchy(data.rawPointerPress, data, released);
        }
        // Every flag is cleared, so a stray up cannot fire again before the next Press.
        data.eligibleForUp = false;
        data.longPressing = false;
        data.eligibleForClick = false;
        data.eligibleForLongPress = false;
        data.eligibleForLongPressRelease = false;
        data.rawPointerPress = null;
    }

    private void ProcessTouch(GameObject hit)
    {
        var data = _pointerData;
        var position = GvrControllerInput.TouchPos;
        if (GvrControllerInput.TouchDown)
        {
            // A new touch starts with no drag and records where it began.
            data.DragDirection = Vector2.zero;
            data.TouchPosition = position;
            data.Reset();
            _executor.ExecuteHierarchy<ITouchDownHandler>(hit, data, (h, d) => h.OnTouchDown((DollyPointerEventData)d));
        }
        else if (GvrControllerInput.IsTouching && position != data.TouchPosition)
        {
            // DragDirection is the move since the last position sent: going from (0.4, 0.5) to
            // (0.5, 0.5) gives (0.1, 0).
            data.DragDirection = position - data.TouchPosition;
            data.TouchPosition = position;
            data.Reset();
            _executor.ExecuteHierarchy<ITouchDragHandler>(hit, data, (h, d) => h.OnTouchDrag((DollyPointerEventData)d));
        }
        else if (GvrControllerInput.TouchUp)
        {
            data.Reset();
            _executor.ExecuteHierarchy<ITouchUpHandler>(hit, data, (h, d) => h.OnTouchUp((DollyPointerEventData)d));
        }
        // The detector is fed every frame, whichever branch above ran.
        SwipeDetector.Process(GvrControllerInput.TouchDown, GvrControllerInput.TouchUp, position);
    }

    private void OnSwipe(Vector2 direction)
    {
        _pointerData.Swipe = direction;
        _pointerData.Reset();
        // The swipe direction travels on the pointer data, and the swipe goes to the object
        // hovered as of the last ProcessHover.
        _executor.ExecuteHierarchy<ISwipeHandler>(_pointerData.pointerEnter, _pointerData, (h, d) => h.OnSwipe((DollyPointerEventData)d));
    }

    private void ProcessGaze()
    {
        var head = Camera.main;
        RaycastHit hit;
        // This raycast ignores the UI raycasters and RayCastEventsEnabled; without a main camera,
        // nothing is gazed.
        var gazed = head != null && Physics.Raycast(head.transform.position, head.transform.forward, out hit)
            ? hit.collider.gameObject
            : null;
        if (gazed != _gazeData.GazeEnter)
        {
            if (_gazeData.GazeEnter != null)
            {
                _gazeData.Reset();
                _executor.ExecuteHierarchy<IGazeExitHandler>(_gazeData.GazeEnter, _gazeData, (h, d) => h.OnGazeExit((DollyGazeEventData)d));
                // Hovered only ever holds the one current gaze target.
                _gazeData.Hovered.Clear();
            }
            _gazeData.GazeEnter = gazed;
            // HoverTime restarts on every change and grows while the gaze stays on one object:
            // half a second of gazing gives about 0.5.
            _gazeData.HoverTime = 0f;
            if (gazed != null)
            {
                _gazeData.Hovered.Add(gazed);
                _gazeData.Reset();
                _executor.ExecuteHierarchy<IGazeEnterHandler>(gazed, _gazeData, (h, d) => h.OnGazeEnter((DollyGazeEventData)d));
            }
        }
        else if (gazed != null)
        {
            _gazeData.HoverTime += Time.deltaTime;
            _gazeData.Reset();
            // Gazing fires every frame the target stays the same, except the frame it was entered.
            _executor.ExecuteHierarchy<IGazingHandler>(gazed, _gazeData, (h, d) => h.OnGazing((DollyGazeEventData)d));
        }
    }
}
