/*
 * Responds to selected-pointer click and enter only while the configured InventoryObject is the
 * inventory tool's current object. A matching click invokes Trigger and, if RemoveObject is set,
 * removes the item from inventory. Enter shows a touchpad tooltip by key, and exit clears it.
 */
using Syritro;
using UnityEngine;

public class InventoryObjectSelectedPointerClickTrigger : DollyEventTrigger, IInventoryObjectSelectedPointerClickHandler, IInventoryObjectSelectedPointerEnterHandler, IInventoryObjectSelectedPointerExitHandler  
{
    public string TouchpadTooltipKey;
    public InventoryObject InventoryObject;
    public bool RemoveObject = true;
    
    public void OnInventoryObjectSelectedPointerClick(DollyPointerEventData eventData)
    {
        if (InventoryObject == App_Base<DollyApp>.Instance.ToolStack.InventoryTool.CurrentInventoryObject)
        {
            Trigger.Invoke(eventData);
            // Removal runs after Trigger, so listeners run while the object is still current.
            if (RemoveObject)
            {
                App_Base<DollyApp>.Instance.ToolStack.InventoryTool.RemoveFromInventory();
            }
        }
    }

    public void OnInventoryObjectSelectedPointerEnter(DollyPointerEventData eventData)
    {
        SetTooltipOnIfValid();
    }

    public void OnInventoryObjectSelectedPointerExit(DollyPointerEventData eventData)
    {
        SetTooltipOff();
    }

    private void SetTooltipOnIfValid()
    {
        // A null or empty TouchpadTooltipKey skips setting the tooltip.
        if (InventoryObject == App_Base<DollyApp>.Instance.ToolStack.InventoryTool.CurrentInventoryObject && !string.IsNullOrEmpty(TouchpadTooltipKey))
        {
            App_Base<DollyApp>.Instance.Player.GvrController.SetTouchpadTooltip(TouchpadTooltipKey);
        }
    }

    private void SetTooltipOff()
    {
        // Exit does not check the current object. It clears the tooltip only when a key is
        // configured, so keyless triggers never clear a tooltip shown by something else.
        if (!string.IsNullOrEmpty(TouchpadTooltipKey))
        {
            App_Base<DollyApp>.Instance.Player.GvrController.SetTouchpadTooltip(string.Empty);
        }
    }
}
