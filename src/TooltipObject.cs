/*
 * While the pointer is over the object, it shows its own non-empty tooltip keys on the controller.
 * On exit it restores the current tool's defaults.
 */
using UnityEngine.EventSystems;
using Syritro;

public class TooltipObject : UnityEngine.MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
	public string touchpadTooltipKey;
	public string appTooltipKey;

	public void OnPointerEnter(PointerEventData eventData)
	{
		if (!string.IsNullOrEmpty(touchpadTooltipKey))
		{
			DollyApp.Instance.Player.GvrController.SetTouchpadTooltip(touchpadTooltipKey);
		}

		if (!string.IsNullOrEmpty(appTooltipKey))
		{
			DollyApp.Instance.Player.GvrController.SetAppTooltip(appTooltipKey);
		}
	}

	/// <summary>
	/// The app tooltip is always reset on exit, even when this object set none; the touchpad
	/// tooltip is reset only when it had a key.
	/// </summary>
	public void OnPointerExit(PointerEventData eventData)
	{
		var curTool = DollyApp.Instance.ToolStack.GetCurrentTool();
		if (!string.IsNullOrEmpty(touchpadTooltipKey))
		{
			DollyApp.Instance.Player.GvrController.SetTouchpadTooltip(curTool.DefaultTouchpadTooltip);
		}

		DollyApp.Instance.Player.GvrController.SetAppTooltip(curTool.DefaultAppTooltip);
	}
}
