using UnityEngine;

/// <summary>
/// The base of the project's controller visuals: the app button with its tooltip, which the
/// subclasses' buttons join.
/// </summary>
public class DollyGvrBaseControllerVisual : GvrControllerVisual
{
    [SerializeField] protected ControllerButton _appButton;

    public void SetAppTooltip(string key)
    {
        if (_appButton)
        {
            _appButton.SetText(key);
        }
    }

    public virtual void AllButtonsSetEnabled(bool buttonEnabled)
    {
        if (_appButton)
        {
            _appButton.enabled = buttonEnabled;
        }
    }

    public virtual void AllButtonsSetActive(bool active)
    {
        if (_appButton)
        {
            _appButton.gameObject.SetActive(active);
        }
    }
}
