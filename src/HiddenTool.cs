using System;
using System.Collections;

/// <summary>
/// A tool with neither controller nor laser in view, whose clicks raise OnClick for the scene.
/// </summary>
public class HiddenTool : PlayerTool
{
    public event Action OnClick;

    protected override IEnumerator OnEnableRoutine()
    {
        yield return StartCoroutine(base.OnEnableRoutine());
        ControllerInstance.gameObject.SetActive(false);
        LaserPointerInstance.gameObject.SetActive(false);
    }

    protected override void HandleClick(ButtonType button, DollyPointerEventData eventData)
    {
        OnClick?.Invoke();
    }
}
