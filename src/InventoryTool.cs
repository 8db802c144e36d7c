/*
 * Turns save data into browsable pages and turns controller input on those pages into events.
 * Opening the tool waits for the base routine, switches the controller pose and adds one page per
 * registered object whose key is true in save data. Closing restores the pose and drops every
 * page. Clicks set CurrentInventoryObject from the current page, and non-paging buttons then raise
 * InventoryClicked. RemoveFromInventory clears that object's save flag, so later rebuilds skip it.
 */
using System;
using System.Collections;
using Syritro;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Pages through the collected inventory objects. While it is the tool, pointer clicks, enters and
/// exits go to the targets' IInventoryObjectSelectedPointer* handlers; the tool takes the click
/// first, so the clicked page is the current inventory object when the target gets it.
/// </summary>
[RequireComponent(typeof(ControllerPointingUpTrigger))]
public class InventoryTool : PaginationTool, IEventOverrideHandler<IPointerClickHandler>,
    IEventOverrideHandler<IPointerEnterHandler>, IEventOverrideHandler<IPointerExitHandler> {
    private const string _inspectKey = "tooltip_inspect";

    private BaseEventData _cachedHoverEventData;
    private GameObject _cachedHoverTarget;

    /// <summary>
    /// Handlers receive the current page's InventoryObject, and only buttons other than Left and
    /// Right raise it.
    /// </summary>
    public event Action<InventoryObject> InventoryClicked;

    /// <summary>
    /// Written by HandleClick and read by RemoveFromInventory; it keeps its last value after the
    /// pages are removed on disable.
    /// </summary>
    public InventoryObject CurrentInventoryObject { get; set; }

    /// <summary>
    /// ExecuteEvents.GetEventHandler walks from root up through its parents to the first object
    /// with the selected-click handler, returning null if none has one.
    /// </summary>
    GameObject IEventOverrideHandler<IPointerClickHandler>.GetEventHandler<T>(GameObject root) {
        return UnityEngine.EventSystems.ExecuteEvents.GetEventHandler<IInventoryObjectSelectedPointerClickHandler>(root);
    }

    void IEventOverrideHandler<IPointerClickHandler>.OverrideExecuteEvent<T>(GameObject target, BaseEventData eventData) {
        // The direct cast requires a PointerEventData; the paginator's own click handling runs
        // before the target's handler is executed.
        OnPointerClick((PointerEventData)eventData);
        App_Base<DollyApp>.Instance.InputModule.EventExecutor.Execute<IInventoryObjectSelectedPointerClickHandler>(target, eventData, (handler, data) => handler.OnInventoryObjectSelectedPointerClick(data as DollyPointerEventData));
    }

    GameObject IEventOverrideHandler<IPointerClickHandler>.OverrideExecuteHierarchyEvent<T>(GameObject target, BaseEventData eventData) {
        // Same order as the single-target path: the tool's click handling first, then the
        // hierarchy dispatch, whose result is returned.
        OnPointerClick((PointerEventData)eventData);
        return App_Base<DollyApp>.Instance.InputModule.EventExecutor.ExecuteHierarchy<IInventoryObjectSelectedPointerClickHandler>(target, eventData, (handler, data) => handler.OnInventoryObjectSelectedPointerClick(data as DollyPointerEventData));
    }

    GameObject IEventOverrideHandler<IPointerEnterHandler>.GetEventHandler<T>(GameObject root) {
        return UnityEngine.EventSystems.ExecuteEvents.GetEventHandler<IInventoryObjectSelectedPointerEnterHandler>(root);
    }

    void IEventOverrideHandler<IPointerEnterHandler>.OverrideExecuteEvent<T>(GameObject target, BaseEventData eventData) {
        App_Base<DollyApp>.Instance.InputModule.EventExecutor.Execute<IInventoryObjectSelectedPointerEnterHandler>(target, eventData, (handler, data) => handler.OnInventoryObjectSelectedPointerEnter(data as DollyPointerEventData));
    }

    GameObject IEventOverrideHandler<IPointerEnterHandler>.OverrideExecuteHierarchyEvent<T>(GameObject target, BaseEventData eventData) {
        return App_Base<DollyApp>.Instance.InputModule.EventExecutor.ExecuteHierarchy<IInventoryObjectSelectedPointerEnterHandler>(target, eventData, (handler, data) => handler.OnInventoryObjectSelectedPointerEnter(data as DollyPointerEventData));
    }

    GameObject IEventOverrideHandler<IPointerExitHandler>.GetEventHandler<T>(GameObject root) {
        return UnityEngine.EventSystems.ExecuteEvents.GetEventHandler<IInventoryObjectSelectedPointerExitHandler>(root);
    }

    void IEventOverrideHandler<IPointerExitHandler>.OverrideExecuteEvent<T>(GameObject target, BaseEventData eventData) {
        App_Base<DollyApp>.Instance.InputModule.EventExecutor.Execute<IInventoryObjectSelectedPointerExitHandler>(target, eventData, (handler, data) => handler.OnInventoryObjectSelectedPointerExit(data as DollyPointerEventData));
    }

    GameObject IEventOverrideHandler<IPointerExitHandler>.OverrideExecuteHierarchyEvent<T>(GameObject target, BaseEventData eventData) {
        return App_Base<DollyApp>.Instance.InputModule.EventExecutor.ExecuteHierarchy<IInventoryObjectSelectedPointerExitHandler>(target, eventData, (handler, data) => handler.OnInventoryObjectSelectedPointerExit(data as DollyPointerEventData));
    }

    /// <summary>
    /// Pages are rebuilt each time the tool opens, from only those objects whose key is set in save
    /// data.
    /// </summary>
    protected override IEnumerator OnEnableRoutine() {
        yield return StartCoroutine(base.OnEnableRoutine());
        
        // The pose is switched only after the base enable routine has completed.
        App_Base<DollyApp>.Instance.Player.GvrController.FollowControllerPose.pose = DollyFollowControllerPose.DollyPose.InventoryController;
        
        var inventoryObjects = App_Base<DollyApp>.Instance.Player.Inventory.InventoryObjects;
        // Pages are added in the order of the registered object list, so that order is the
        // browsing order.
        foreach (var inventoryObject in inventoryObjects) {
            bool collected = App_Base<DollyApp>.Instance.SaveData.GetBool(inventoryObject.Key);
            if (collected) {
                Paginator.AddPage(inventoryObject.gameObject);
            }
        }
    }

    protected override void OnDisable() {
        // The follow pose is restored before the base class's disable runs.
        App_Base<DollyApp>.Instance.Player.GvrController.FollowControllerPose.pose = DollyFollowControllerPose.DollyPose.ControllerFromHead;
        
        base.OnDisable();

        // Pages are dropped on close, so the next open rebuilds from current save data.
        Paginator.RemoveAllPages();
    }

    protected override void HandleTouch(ButtonType button, DollyPointerEventData eventData) {
        // Touch state is forwarded only when a controller instance exists, and the base touch
        // handling is not called.
        if (_controllerInstance) {
            _controllerInstance.OnTouch(button, _isTouching, _isPressing);
        }
    }

    public void RemoveFromInventory() {
        if (CurrentInventoryObject != null) {
            // With the flag false, the next OnEnableRoutine leaves this object out of the pages.
            App_Base<DollyApp>.Instance.SaveData.SetBool(CurrentInventoryObject.Key, false);

            // The tool is left before hiding the object, so the removed object is no longer shown.
            App_Base<DollyApp>.Instance.ToolStack.ClearAndSetToDefaultTool();
            CurrentInventoryObject.gameObject.SetActive(false);
        }
    }

    protected override void UpdateTooltips() {
        base.UpdateTooltips();

        // The inspect tooltip appears only when at least one page exists.
        if (_paginator.PageCount > 0) {
            // Nothing checks that the controller instance exists before the tooltip is set.
            _controllerInstance.SetTopButtonTooltip(_inspectKey);
        }
        else {
            _controllerInstance.SetTopButtonTooltip(string.Empty);
        }
    }

    protected override void HandleClick(ButtonType button, DollyPointerEventData eventData) {
        // Base handling runs first, so the current page is read after the base class has processed
        // the button.
        base.HandleClick(button, eventData);

        var currentPage = _paginator.CurrentPage;
        
        if (currentPage != null) {
            // A page without an InventoryObject leaves CurrentInventoryObject unchanged and raises
            // nothing.
            var inventoryObject = currentPage.GetComponent<InventoryObject>();

            if (inventoryObject != null) {
                CurrentInventoryObject = inventoryObject;

                // Left and Right page through objects with a browse sound; any other button
                // inspects the current object.
                if (button == ButtonType.Left || button == ButtonType.Right) {
                    // When cycling is disabled, Left and Right still set CurrentInventoryObject
                    // but play no sound.
                    if (CyclingEnabled) {
                        AkSoundEngine.PostEvent("play_sx_ui_inventory_browse", gameObject);
                    }
                }
                else if (InventoryClicked != null) {
                    InventoryClicked(inventoryObject);
                }
            }
        }
    }
}
