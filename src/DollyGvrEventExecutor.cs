using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Dispatches the input module's events. The current tool sees each event first and takes over
/// the events it overrides (IEventOverrideHandler); then the target gets it; then, if nothing used
/// it, GlobalEventHandler's chains do.
/// </summary>
public class DollyGvrEventExecutor
{
    public PlayerTool Tool { get; set; }

    public bool Execute<T>(GameObject target, BaseEventData eventData, ExecuteEvents.EventFunction<T> functor)
        where T : IEventSystemHandler
    {
        if (Tool != null && Tool.ExecuteEvents(target, eventData, functor))
        {
            return true;
        }
        var handled = ExecuteEvents.Execute(target, eventData, functor);
        ExecuteGlobal(eventData, functor);
        return handled;
    }

    public GameObject ExecuteHierarchy<T>(GameObject root, BaseEventData eventData, ExecuteEvents.EventFunction<T> functor)
        where T : IEventSystemHandler
    {
        if (Tool is IEventOverrideHandler<T>)
        {
            return Tool.ExecuteHierarchy(root, eventData, functor);
        }
        if (Tool != null && Tool.ExecuteEvents(root, eventData, functor))
        {
            // No object in the hierarchy took it, so a press the tool used still pairs with the
            // release's click handler and the click reaches the tool.
            return null;
        }
        var handler = ExecuteEvents.ExecuteHierarchy(root, eventData, functor);
        ExecuteGlobal(eventData, functor);
        return handler;
    }

    public GameObject GetEventHandler<T>(GameObject root) where T : IEventSystemHandler
    {
        return Tool is IEventOverrideHandler<T> ? Tool.GetEventHandler<T>(root) : ExecuteEvents.GetEventHandler<T>(root);
    }

    private static void ExecuteGlobal<T>(BaseEventData eventData, ExecuteEvents.EventFunction<T> functor)
        where T : IEventSystemHandler
    {
        if (!eventData.used && DollyApp.Instance != null && DollyApp.Instance.GlobalEventHandler != null)
        {
            ExecuteEvents.Execute(DollyApp.Instance.GlobalEventHandler.gameObject, eventData, functor);
        }
    }
}
