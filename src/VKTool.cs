/*
 * Player tool that routes the standard pointer down, enter and exit events to handlers
 * implementing VK-tool-specific interfaces in place of the usual ones. Each GetEventHandler looks
 * for the VK interface instead of the standard one, and the override methods run the matching VK
 * callback through the app's event executor. Pointer down also goes to the required
 * VKTriggerHandler on every path. App here refers to DollyApp.
 */
using Syritro;
using UnityEngine;
using UnityEngine.EventSystems;
using App = DollyApp;

[RequireComponent(typeof(VKTriggerHandler))]
public class VKTool : PlayerTool,
    IEventOverrideHandler<IPointerDownHandler>,
    IEventOverrideHandler<IPointerEnterHandler>,
    IEventOverrideHandler<IPointerExitHandler>
{
    [SerializeField] private VKTriggerHandler _triggerHandler;
    [SerializeField] private DollyGvrLaserPointer _laserPointerPrefab;

    GameObject IEventOverrideHandler<IPointerDownHandler>.GetEventHandler<T>(GameObject target)
    {
        // The generic type T is ignored. ExecuteEvents walks up from the target to the first
        // object that has the VK-specific handler.
        return UnityEngine.EventSystems.ExecuteEvents.GetEventHandler<IVKToolPointerDownHandler>(target);
    }

    GameObject IEventOverrideHandler<IPointerEnterHandler>.GetEventHandler<T>(GameObject target)
    {
        return UnityEngine.EventSystems.ExecuteEvents.GetEventHandler<IVKToolPointerEnterHandler>(target);
    }

    GameObject IEventOverrideHandler<IPointerExitHandler>.GetEventHandler<T>(GameObject target)
    {
        return UnityEngine.EventSystems.ExecuteEvents.GetEventHandler<IVKToolPointerExitHandler>(target);
    }

    void IEventOverrideHandler<IPointerDownHandler>.OverrideExecuteEvent<T>(GameObject target,
        BaseEventData eventData)
    {
        // In this path the trigger handler is the only receiver, since no
        // IVKToolPointerDownHandler on the target is invoked. Use marks the event as consumed.
        _triggerHandler.OnPointerDown(eventData as DollyPointerEventData);
        eventData.Use();
    }

    void IEventOverrideHandler<IPointerEnterHandler>.OverrideExecuteEvent<T>(GameObject target,
        BaseEventData eventData)
    {
        // The event goes only to the target, through the app's executor, and the data is cast to
        // DollyPointerEventData, which yields null for any other event data type.
        App.Instance.InputModule.EventExecutor.Execute<IVKToolPointerEnterHandler>(target, eventData,
            delegate(IVKToolPointerEnterHandler handler, BaseEventData data)
            {
                handler.OnVKToolPointerEnter(data as DollyPointerEventData);
            });
        eventData.Use();
    }

    void IEventOverrideHandler<IPointerExitHandler>.OverrideExecuteEvent<T>(GameObject target, BaseEventData eventData)
    {
        App.Instance.InputModule.EventExecutor.Execute<IVKToolPointerExitHandler>(target, eventData,
            delegate(IVKToolPointerExitHandler handler, BaseEventData data)
            {
                handler.OnVKToolPointerExit(data as DollyPointerEventData);
            });
        eventData.Use();
    }

    GameObject IEventOverrideHandler<IPointerDownHandler>.OverrideExecuteHierarchyEvent<T>(GameObject target,
        BaseEventData eventData)
    {
        // The trigger handler is notified first; the down event then bubbles up the hierarchy, and
        // the object that handled it is returned.
        _triggerHandler.OnPointerDown(eventData as DollyPointerEventData);
        return App.Instance.InputModule.EventExecutor.ExecuteHierarchy<IVKToolPointerDownHandler>(target, eventData,
            delegate(IVKToolPointerDownHandler handler, BaseEventData data)
            {
                handler.OnVKToolPointerDown(data as DollyPointerEventData);
            });
    }

    GameObject IEventOverrideHandler<IPointerEnterHandler>.OverrideExecuteHierarchyEvent<T>(GameObject target,
        BaseEventData eventData)
    {
        // Unlike the non-hierarchy overrides, the hierarchy overrides for enter and exit do not
        // call Use on the event.
        return App.Instance.InputModule.EventExecutor.ExecuteHierarchy<IVKToolPointerEnterHandler>(target, eventData,
            delegate(IVKToolPointerEnterHandler handler, BaseEventData data)
            {
                handler.OnVKToolPointerEnter(data as DollyPointerEventData);
            });
    }

    GameObject IEventOverrideHandler<IPointerExitHandler>.OverrideExecuteHierarchyEvent<T>(GameObject target,
        BaseEventData eventData)
    {
        return App.Instance.InputModule.EventExecutor.ExecuteHierarchy<IVKToolPointerExitHandler>(target, eventData,
            delegate(IVKToolPointerExitHandler handler, BaseEventData data)
            {
                handler.OnVKToolPointerExit(data as DollyPointerEventData);
            });
    }

    protected override DollyGvrLaserPointer CreateLaserInstance()
    {
        // Each call instantiates a new laser from the serialized prefab.
        return Instantiate(_laserPointerPrefab);
    }
}
