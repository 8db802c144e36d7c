/*
 * Turns each Unity EventSystem pointer callback and each Syritro app-button, touch, swipe and gaze
 * callback this component receives into a chain of handlers, with one private list per event kind.
 * Subscribers join through the public events, whose add accessors put them at the front of that
 * kind's list. The matching On* method hands the list to an InvokeHandler overload, which offers
 * the event to a snapshot of it until one handler returns true. Awake seeds every list with a
 * wrapper around the inspector UnityEvent, and that wrapper always consumes. A subscriber added
 * before Awake therefore sits behind the wrapper and never receives events, so subscriptions must
 * come after Awake.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using Syritro;

/// <summary>
/// Receives every pointer, app-button, touch, swipe and gaze callback and offers it to a per-kind
/// handler list, newest first, stopping at the first handler that returns true.
/// </summary>
public class GlobalEventHandler : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerClickHandler,
                                  IPointerLongPressHandler, IPointerLongPressingHandler, IPointerLongPressReleasedHandler,
                                  IPointerEnterHandler, IPointerExitHandler,
                                  IAppButtonDownHandler, IAppButtonUpHandler, IAppButtonClickHandler,
                                  IAppButtonLongPressHandler, IAppButtonLongPressingHandler, IAppButtonLongPressReleasedHandler,
                                  ITouchDownHandler, ITouchUpHandler, ITouchDragHandler, ISwipeHandler,
                                  IGazeEnterHandler, IGazeExitHandler, IGazingHandler
{
    /// <summary>
    /// A handler returns true to consume the event, so handlers further down the list never see it.
    /// </summary>
    public delegate bool PointerEventHandler(PointerEventData pointerEvent);
    /// <summary>
    /// Same consume-by-returning-true contract as PointerEventHandler, but for
    /// DollyPointerEventData, which the long-press, app-button, touch and swipe events carry.
    /// </summary>
    public delegate bool DollyPointerEventHandler(DollyPointerEventData pointerEvent);
    /// <summary>
    /// Gaze variant of the contract; only the three gaze events use it.
    /// </summary>
    public delegate bool DollyGazeEventHandler(DollyGazeEventData gazeEvent);


    /// <summary>
    /// Inspector fallbacks; Awake wraps each one as the first handler of its list, which keeps it
    /// last in line once others subscribe.
    /// </summary>
    public PointerUnityEvent DefaultPointerUp;
    public PointerUnityEvent DefaultPointerDown;
    public PointerUnityEvent DefaultPointerClick;
    public PointerUnityEvent DefaultPointerEnter;
    public PointerUnityEvent DefaultPointerExit;

    /// <summary>
    /// Long-press fallbacks take DollyPointerEventData, so Awake wraps them with
    /// BuildBaseDollyHandler rather than BuildBaseHandler.
    /// </summary>
    public DollyPointerUnityEvent DefaultPointerLongPress;
    public DollyPointerUnityEvent DefaultPointerLongPressing;
    public DollyPointerUnityEvent DefaultPointerLongPressReleased;

    /// <summary>
    /// App-button fallbacks; Awake wires each one to the app-button event with the matching name.
    /// </summary>
    public DollyPointerUnityEvent DefaultAppUp;
    public DollyPointerUnityEvent DefaultAppDown;
    public DollyPointerUnityEvent DefaultAppClick;
    public DollyPointerUnityEvent DefaultAppLongPress;
    public DollyPointerUnityEvent DefaultAppLongPressing;
    public DollyPointerUnityEvent DefaultAppLongPressReleased;

    public DollyPointerUnityEvent DefaultTouchDown;
    public DollyPointerUnityEvent DefaultTouchUp;
    public DollyPointerUnityEvent DefaultTouchDrag;
    /// <summary>
    /// Awake wires this one to the Swipe event, not to any touch event.
    /// </summary>
    public DollyPointerUnityEvent DefaultTouchSwipe;

    /// <summary>
    /// Gaze fallbacks receive DollyGazeEventData through BuildBaseDollyGazeHandler.
    /// </summary>
    public DollyGazeUnityEvent DefaultGazeEnter;
    public DollyGazeUnityEvent DefaultGazeExit;
    public DollyGazeUnityEvent DefaultGazing;


    /// <summary>
    /// Each list holds all the state for one event kind: index 0 holds the newest subscriber and
    /// the last entry holds the Awake default. The event accessors edit the list and the On* method
    /// reads it. readonly fixes the list object, not its contents.
    /// </summary>
    private readonly List<PointerEventHandler> _pointerUpHandlers = new List<PointerEventHandler>();
    private readonly List<PointerEventHandler> _pointerDownHandlers = new List<PointerEventHandler>();
    private readonly List<PointerEventHandler> _pointerClickHandlers = new List<PointerEventHandler>();
    private readonly List<PointerEventHandler> _pointerEnterHandlers = new List<PointerEventHandler>();
    private readonly List<PointerEventHandler> _pointerExitHandlers = new List<PointerEventHandler>();

    /// <summary>
    /// Long-press lists hold DollyPointerEventHandler delegates and are read by the
    /// DollyPointerEventData overload of InvokeHandler.
    /// </summary>
    private readonly List<DollyPointerEventHandler> _pointerLongPressHandlers = new List<DollyPointerEventHandler>();
    private readonly List<DollyPointerEventHandler> _pointerLongPressingHandlers = new List<DollyPointerEventHandler>();
    private readonly List<DollyPointerEventHandler> _pointerLongPressReleasedHandlers = new List<DollyPointerEventHandler>();

    private readonly List<DollyPointerEventHandler> _appUpHandlers = new List<DollyPointerEventHandler>();
    private readonly List<DollyPointerEventHandler> _appDownHandlers = new List<DollyPointerEventHandler>();
    private readonly List<DollyPointerEventHandler> _appClickHandlers = new List<DollyPointerEventHandler>();
    private readonly List<DollyPointerEventHandler> _appLongPressHandlers = new List<DollyPointerEventHandler>();
    private readonly List<DollyPointerEventHandler> _appLongPressingHandlers = new List<DollyPointerEventHandler>();
    private readonly List<DollyPointerEventHandler> _appLongPressReleasedHandlers = new List<DollyPointerEventHandler>();

    /// <summary>
    /// Touch lists; _swipeHandlers is a separate list, so swipe subscribers and touch-drag
    /// subscribers are never offered each other's events.
    /// </summary>
    private readonly List<DollyPointerEventHandler> _touchDownHandlers = new List<DollyPointerEventHandler>();
    private readonly List<DollyPointerEventHandler> _touchUpHandlers = new List<DollyPointerEventHandler>();
    private readonly List<DollyPointerEventHandler> _touchDragHandlers = new List<DollyPointerEventHandler>();
    private readonly List<DollyPointerEventHandler> _swipeHandlers = new List<DollyPointerEventHandler>();

    /// <summary>
    /// Gaze lists, dispatched by the DollyGazeEventData overload.
    /// </summary>
    private readonly List<DollyGazeEventHandler> _gazeEnterHandlers = new List<DollyGazeEventHandler>();
    private readonly List<DollyGazeEventHandler> _gazeExitHandlers = new List<DollyGazeEventHandler>();
    private readonly List<DollyGazeEventHandler> _gazingHandlers = new List<DollyGazeEventHandler>();

    /// <summary>
    /// Runs before any other subscriber can be added through the events, so each default handler
    /// always ends up at the tail of its list.
    /// </summary>
    public void Awake()
    {
        // Each += here goes through the custom add accessor and inserts at index 0. Unless
        // something subscribed before Awake, the list is still empty at this point, so the default
        // becomes its only entry and later inserts push it to the end.
        PointerUp += BuildBaseHandler(DefaultPointerUp);
        PointerDown += BuildBaseHandler(DefaultPointerDown);
        PointerClick += BuildBaseHandler(DefaultPointerClick);
        PointerEnter += BuildBaseHandler(DefaultPointerEnter);
        PointerExit += BuildBaseHandler(DefaultPointerExit);

        PointerLongPress += BuildBaseDollyHandler(DefaultPointerLongPress);
        PointerLongPressing += BuildBaseDollyHandler(DefaultPointerLongPressing);
        PointerLongPressReleased += BuildBaseDollyHandler(DefaultPointerLongPressReleased);

        AppButtonUp += BuildBaseDollyHandler(DefaultAppUp);
        AppButtonDown += BuildBaseDollyHandler(DefaultAppDown);
        AppButtonClick += BuildBaseDollyHandler(DefaultAppClick);
        AppButtonLongPress += BuildBaseDollyHandler(DefaultAppLongPress);
        AppButtonLongPressing += BuildBaseDollyHandler(DefaultAppLongPressing);
        AppButtonLongPressReleased += BuildBaseDollyHandler(DefaultAppLongPressReleased);

        TouchDown += BuildBaseDollyHandler(DefaultTouchDown);
        TouchUp += BuildBaseDollyHandler(DefaultTouchUp);
        TouchDrag += BuildBaseDollyHandler(DefaultTouchDrag);
        // Swipe takes the DefaultTouchSwipe field, since no default field is named after Swipe.
        Swipe += BuildBaseDollyHandler(DefaultTouchSwipe);

        GazeEnter += BuildBaseDollyGazeHandler(DefaultGazeEnter);
        GazeExit += BuildBaseDollyGazeHandler(DefaultGazeExit);
        Gazing += BuildBaseDollyGazeHandler(DefaultGazing);
    }

    /// <summary>
    /// The wrapper always returns true, so the default event ends the chain; it is reached only
    /// when no newer handler consumed the event.
    /// </summary>
    private static PointerEventHandler BuildBaseHandler(PointerUnityEvent unityEvent)
    {
        // The lambda captures the UnityEvent object passed in at Awake. Assigning a new object to
        // the public field later does not change what the wrapper calls, but listeners added to
        // the original object still run. If the field was null at Awake, Invoke throws a
        // NullReferenceException, which InvokeHandler catches and logs.
        return pData =>
        {
            unityEvent.Invoke(pData);
            return true;
        };
    }

    private static DollyPointerEventHandler BuildBaseDollyHandler(DollyPointerUnityEvent unityEvent)
    {
        // Same wrapping for DollyPointerEventData fallbacks; returning true stops the chain here
        // too.
        return pData =>
        {
            unityEvent.Invoke(pData);
            return true;
        };
    }

    private static DollyGazeEventHandler BuildBaseDollyGazeHandler(DollyGazeUnityEvent unityEvent)
    {
        // Gaze version of the same wrapper, so gaze dispatch also ends at its default.
        return pData =>
        {
            unityEvent.Invoke(pData);
            return true;
        };
    }

    /// <summary>
    /// Walks the list front to back. A null entry is skipped. A handler that throws is logged and
    /// treated as not consuming, so the event goes on to the next handler. An empty list does
    /// nothing.
    /// </summary>
    private void InvokeHandler(IList<DollyPointerEventHandler> handlers, DollyPointerEventData input)
    {
        // Walks a copy, so a handler that adds or removes a subscriber during dispatch changes only
        // the later events.
        handlers = new List<DollyPointerEventHandler>(handlers);
        // Worked example with the list [C, B, Default]. C returns false, so the loop continues. B
        // throws, the exception is logged and the loop continues. Default invokes its UnityEvent
        // and returns true, so the loop breaks. Had C returned true, neither B nor Default would
        // run.
        for (var i = 0; i < handlers.Count; i++)
        {
            var handler = handlers[i];
            // A += null reaches the custom add accessor with value null and is stored, so null
            // entries can exist and must be skipped rather than called.
            if (handler == null)
            {
                continue;
            }
            try
            {
                // Only a true return stops dispatch; both false and a thrown exception let the
                // next handler try.
                if (handler(input))
                {
                    break;
                }
            }
            catch (Exception ex)
            {
                // Catching here keeps a subscriber that throws from stopping the rest of the chain
                // or from reaching whoever called the On* method.
                Log.Exception(Tag.Controller, ex);
            }
        }
    }


    /// <summary>
    /// Same dispatch rule as the pointer overload, applied to gaze events.
    /// </summary>
    private void InvokeHandler(IList<DollyGazeEventHandler> handlers, DollyGazeEventData input)
    {
        // The compiler picks this overload from the list's element type, so only the gaze On*
        // methods land here.
        handlers = new List<DollyGazeEventHandler>(handlers);
        for (var i = 0; i < handlers.Count; i++)
        {
            var handler = handlers[i];
            if (handler == null)
            {
                continue;
            }
            try
            {
                if (handler(input))
                {
                    break;
                }
            }
            catch (Exception ex)
            {
                Log.Exception(Tag.Controller, ex);
            }
        }
    }

    /// <summary>
    /// Same dispatch rule, applied to the standard Unity pointer events.
    /// </summary>
    private void InvokeHandler(IList<PointerEventHandler> handlers, PointerEventData input)
    {
        // PointerEventData is a Unity class, so every handler tried sees the same instance,
        // including any change an earlier, declining handler made to it.
        handlers = new List<PointerEventHandler>(handlers);
        for (var i = 0; i < handlers.Count; i++)
        {
            var handler = handlers[i];
            if (handler == null)
            {
                continue;
            }
            try
            {
                if (handler(input))
                {
                    break;
                }
            }
            catch (Exception ex)
            {
                Log.Exception(Tag.Controller, ex);
            }
        }
    }

    /// <summary>
    /// Insert at index 0 gives the newest subscriber first refusal. Adding the same delegate twice
    /// stores it twice, and each remove takes out only the first match.
    /// </summary>
    public event PointerEventHandler PointerUp
    {
        add
        {
            // Insert shifts every existing entry, so each subscribe costs time linear in the list
            // length, and handlers are offered events in the reverse of their subscription order.
            _pointerUpHandlers.Insert(0, value);
        }
        remove
        {
            // Remove matches by delegate equality, meaning the same method on the same target. A
            // separately written lambda with the same body is a different method and does not
            // match. Removing something that is not in the list does nothing.
            _pointerUpHandlers.Remove(value);
        }
    }

    /// <summary>
    /// Only forwards the callback. The list passed is the one the PointerUp accessors edit, so
    /// subscribing to PointerUp is how code intercepts this callback.
    /// </summary>
    public void OnPointerUp(PointerEventData eventData)
    {
        InvokeHandler(_pointerUpHandlers, eventData);
    }

    public event PointerEventHandler PointerDown
    {
        add
        {
            _pointerDownHandlers.Insert(0, value);
        }
        remove
        {
            _pointerDownHandlers.Remove(value);
        }
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        InvokeHandler(_pointerDownHandlers, eventData);
    }

    public event PointerEventHandler PointerClick
    {
        add
        {
            _pointerClickHandlers.Insert(0, value);
        }
        remove
        {
            _pointerClickHandlers.Remove(value);
        }
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        InvokeHandler(_pointerClickHandlers, eventData);
    }

    public event PointerEventHandler PointerEnter
    {
        add
        {
            _pointerEnterHandlers.Insert(0, value);
        }
        remove
        {
            _pointerEnterHandlers.Remove(value);
        }
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        InvokeHandler(_pointerEnterHandlers, eventData);
    }

    public event PointerEventHandler PointerExit
    {
        add
        {
            _pointerExitHandlers.Insert(0, value);
        }
        remove
        {
            _pointerExitHandlers.Remove(value);
        }
    }
    public void OnPointerExit(PointerEventData eventData)
    {
        InvokeHandler(_pointerExitHandlers, eventData);
    }

    /// <summary>
    /// Long press, app button, touch and gaze events below follow the same newest-first add and
    /// remove rules as PointerUp.
    /// </summary>
    public event DollyPointerEventHandler PointerLongPress
    {
        add
        {
            _pointerLongPressHandlers.Insert(0, value);
        }
        remove
        {
            _pointerLongPressHandlers.Remove(value);
        }
    }

    /// <summary>
    /// Long-press callbacks come through the Syritro interfaces listed on the class and use the
    /// same dispatch as the pointer ones.
    /// </summary>
    public void OnPointerLongPress(DollyPointerEventData eventData)
    {
        InvokeHandler(_pointerLongPressHandlers, eventData);
    }

    public event DollyPointerEventHandler PointerLongPressing
    {
        add
        {
            _pointerLongPressingHandlers.Insert(0, value);
        }
        remove
        {
            _pointerLongPressingHandlers.Remove(value);
        }
    }

    /// <summary>
    /// Each call copies the whole list before dispatching, so the cost of one call grows with the
    /// number of subscribers to this event.
    /// </summary>
    public void OnPointerLongPressing(DollyPointerEventData eventData)
    {
        InvokeHandler(_pointerLongPressingHandlers, eventData);
    }

    public event DollyPointerEventHandler PointerLongPressReleased
    {
        add
        {
            _pointerLongPressReleasedHandlers.Insert(0, value);
        }
        remove
        {
            _pointerLongPressReleasedHandlers.Remove(value);
        }
    }

    public void OnPointerLongPressReleased(DollyPointerEventData eventData)
    {
        InvokeHandler(_pointerLongPressReleasedHandlers, eventData);
    }

    public event DollyPointerEventHandler AppButtonUp
    {
        add
        {
            _appUpHandlers.Insert(0, value);
        }
        remove
        {
            _appUpHandlers.Remove(value);
        }
    }

    public void OnAppButtonUp(DollyPointerEventData eventData)
    {
        // Each app-button callback has its own list, so a handler subscribed to AppButtonDown is
        // never offered the up or click events.
        InvokeHandler(_appUpHandlers, eventData);
    }

    public event DollyPointerEventHandler AppButtonDown
    {
        add
        {
            _appDownHandlers.Insert(0, value);
        }
        remove
        {
            _appDownHandlers.Remove(value);
        }
    }

    public void OnAppButtonDown(DollyPointerEventData eventData)
    {
        InvokeHandler(_appDownHandlers, eventData);
    }

    public event DollyPointerEventHandler AppButtonClick
    {
        add
        {
            _appClickHandlers.Insert(0, value);
        }
        remove
        {
            _appClickHandlers.Remove(value);
        }
    }

    public void OnAppButtonClick(DollyPointerEventData eventData)
    {
        InvokeHandler(_appClickHandlers, eventData);
    }

    public event DollyPointerEventHandler AppButtonLongPress
    {
        add
        {
            _appLongPressHandlers.Insert(0, value);
        }
        remove
        {
            _appLongPressHandlers.Remove(value);
        }
    }

    public void OnAppButtonLongPress(DollyPointerEventData eventData)
    {
        InvokeHandler(_appLongPressHandlers, eventData);
    }

    public event DollyPointerEventHandler AppButtonLongPressing
    {
        add
        {
            _appLongPressingHandlers.Insert(0, value);
        }
        remove
        {
            _appLongPressingHandlers.Remove(value);
        }
    }

    public void OnAppButtonLongPressing(DollyPointerEventData eventData)
    {
        InvokeHandler(_appLongPressingHandlers, eventData);
    }

    public event DollyPointerEventHandler AppButtonLongPressReleased
    {
        add
        {
            _appLongPressReleasedHandlers.Insert(0, value);
        }
        remove
        {
            _appLongPressReleasedHandlers.Remove(value);
        }
    }

    public void OnAppButtonLongPressReleased(DollyPointerEventData eventData)
    {
        InvokeHandler(_appLongPressReleasedHandlers, eventData);
    }

    public event DollyPointerEventHandler TouchDown
    {
        add
        {
            _touchDownHandlers.Insert(0, value);
        }
        remove
        {
            _touchDownHandlers.Remove(value);
        }
    }

    /// <summary>
    /// Touch down, up and drag use separate lists, so consuming TouchDown has no effect on whether
    /// TouchUp handlers run for the same touch.
    /// </summary>
    public void OnTouchDown(DollyPointerEventData eventData)
    {
        InvokeHandler(_touchDownHandlers, eventData);
    }

    public event DollyPointerEventHandler TouchUp
    {
        add
        {
            _touchUpHandlers.Insert(0, value);
        }
        remove
        {
            _touchUpHandlers.Remove(value);
        }
    }

    public void OnTouchUp(DollyPointerEventData eventData)
    {
        InvokeHandler(_touchUpHandlers, eventData);
    }

    public event DollyPointerEventHandler TouchDrag
    {
        add
        {
            _touchDragHandlers.Insert(0, value);
        }
        remove
        {
            _touchDragHandlers.Remove(value);
        }
    }

    public void OnTouchDrag(DollyPointerEventData eventData)
    {
        InvokeHandler(_touchDragHandlers, eventData);
    }

    public event DollyPointerEventHandler Swipe
    {
        add
        {
            _swipeHandlers.Insert(0, value);
        }
        remove
        {
            _swipeHandlers.Remove(value);
        }
    }
    /// <summary>
    /// When no subscriber consumes a swipe, dispatch ends at the DefaultTouchSwipe wrapper set up
    /// in Awake.
    /// </summary>
    public void OnSwipe(DollyPointerEventData eventData)
    {
        InvokeHandler(_swipeHandlers, eventData);
    }

    public event DollyGazeEventHandler GazeEnter
    {
        add
        {
            _gazeEnterHandlers.Insert(0, value);
        }
        remove
        {
            _gazeEnterHandlers.Remove(value);
        }
    }
    /// <summary>
    /// Passing a gaze list selects the gaze overload of InvokeHandler, so gaze events follow the
    /// same consume rule.
    /// </summary>
    public void OnGazeEnter(DollyGazeEventData eventData)
    {
        InvokeHandler(_gazeEnterHandlers, eventData);
    }

    public event DollyGazeEventHandler GazeExit
    {
        add
        {
            _gazeExitHandlers.Insert(0, value);
        }
        remove
        {
            _gazeExitHandlers.Remove(value);
        }
    }

    public void OnGazeExit(DollyGazeEventData eventData)
    {
        InvokeHandler(_gazeExitHandlers, eventData);
    }

    public event DollyGazeEventHandler Gazing
    {
        add
        {
            _gazingHandlers.Insert(0, value);
        }
        remove
        {
            _gazingHandlers.Remove(value);
        }
    }

    /// <summary>
    /// Like the other On* methods, this copies _gazingHandlers on every call before offering the
    /// event down the chain.
    /// </summary>
    public void OnGazing(DollyGazeEventData eventData)
    {
        InvokeHandler(_gazingHandlers, eventData);
    }
}

/// <summary>
/// Serializable subclasses, because the inspector cannot show the generic UnityEvent types
/// directly.
/// </summary>
[Serializable]
public class PointerUnityEvent : UnityEvent<PointerEventData> { }
/// <summary>
/// There is one subclass per event-data type, matching the three delegate kinds and the three
/// Build* wrappers.
/// </summary>
[Serializable]
public class DollyPointerUnityEvent : UnityEvent<DollyPointerEventData> { }
[Serializable]
public class DollyGazeUnityEvent : UnityEvent<DollyGazeEventData> { }
