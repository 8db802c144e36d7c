/*
 * Lets other code turn the touchpad's ControllerButton on or off and set its tooltip; each call is
 * ignored when no button is assigned.
 */
using Syritro;
using UnityEngine;

public interface ITouchpadTooltipUpdater
{
    void SetTouchpadTooltip(string key);
}

public class DefaultControllerVisual : DollyGvrBaseControllerVisual, ITouchpadTooltipUpdater
{
    [SerializeField] protected ControllerButton _touchpadButton;

    public void TouchpadSetEnabled(bool buttonEnabled)
    {
        if (_touchpadButton)
        {
            // Toggling enabled runs the button's OnEnable or OnDisable, which switches it to
            // Normal or Disabled.
            _touchpadButton.enabled = buttonEnabled;
        }
    }

    public void SetTouchpadTooltip(string key)
    {
        if (_touchpadButton)
        {
            _touchpadButton.SetText(key);
        }
    }
}
