using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// A tool that takes over the dispatch of the events of one handler type while it is the current
/// tool (see PlayerTool.ExecuteEvents).
/// </summary>
public interface IEventOverrideHandler<THandler> where THandler : IEventSystemHandler
{
    void OverrideExecuteEvent<T>(GameObject target, BaseEventData eventData) where T : IEventSystemHandler;
    GameObject OverrideExecuteHierarchyEvent<T>(GameObject target, BaseEventData eventData) where T : IEventSystemHandler;
    GameObject GetEventHandler<T>(GameObject root) where T : IEventSystemHandler;
}
