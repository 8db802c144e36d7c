/*
 * The selection tool: while the controller points up it shows the inventory tooltip, disables the
 * laser, and turns a click into a switch to the inventory tool. Otherwise it clears that tooltip
 * and re-enables the laser. Trigger listeners are added before base.OnEnable and removed in
 * OnDisable.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

[RequireComponent(typeof(ControllerPointingUpTrigger))]
public class SelectionTool : PlayerTool
{
	private const string inventoryTooltipKey = "tag_Inventory";

	private DefaultControllerVisual _toolController;

	[SerializeField] protected ControllerPointingUpTrigger _controllerPointingUpTrigger;

	protected override void OnEnable()
	{
		TagsVisibleOnActivate = true;

		_controllerPointingUpTrigger.enabled = true;
		_controllerPointingUpTrigger.PointingUp.AddListener(OnPointingUp);
		_controllerPointingUpTrigger.StopPointingUp.AddListener(OnStopPointingUp);

		base.OnEnable();
	}

	/// <summary>
	/// Applies the current pointing state once after the base routine, so it takes effect without
	/// waiting for a trigger event.
	/// </summary>
	protected override IEnumerator OnEnableRoutine()
	{
		yield return StartCoroutine(base.OnEnableRoutine());

		if (_controllerPointingUpTrigger.IsPointingUp)
		{
			OnPointingUp();
		}
		else
		{
			OnStopPointingUp();
		}
	}

	protected override void OnDisable()
	{
		_controllerPointingUpTrigger.PointingUp.RemoveListener(OnPointingUp);
		_controllerPointingUpTrigger.StopPointingUp.RemoveListener(OnStopPointingUp);
		_controllerPointingUpTrigger.enabled = false;

		base.OnDisable();
	}

	protected override GvrControllerVisual CreateControllerInstance()
	{
		_toolController = Instantiate(DollyApp.Instance.ToolStack.DefaultToolController);
		return _toolController;
	}

	protected virtual void OnPointingUp()
	{
		DefaultTouchpadTooltip = inventoryTooltipKey;
		DollyApp.Instance.Player.GvrController.SetTouchpadTooltip(inventoryTooltipKey);
		DisableControllerLaser();
	}

	/// <summary>
	/// Storing null as the default keeps TooltipObject's restore on pointer exit consistent with
	/// what is shown.
	/// </summary>
	protected virtual void OnStopPointingUp()
	{
		DefaultTouchpadTooltip = null;
		DollyApp.Instance.Player.GvrController.SetTouchpadTooltip(DefaultTouchpadTooltip);
		EnableControllerLaser();
	}

	/// <summary>
	/// When not pointing up the event is left unused.
	/// </summary>
	protected override void HandleClick(ButtonType button, DollyPointerEventData eventData)
	{
		if (_controllerPointingUpTrigger.IsPointingUp)
		{
			DollyApp.Instance.ToolStack.InventoryTool.SetAsCurrentTool();
			eventData.Use();
		}
	}
}
