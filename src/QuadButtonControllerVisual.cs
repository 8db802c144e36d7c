/*
 * Controller visual with four directional buttons. OnTouch sets each active button's selection
 * state. Only the button matching the touched one is highlighted or pressed, and only if it has an
 * action or _alwaysUpdateButtonState is set; every other button returns to Normal. Per-button
 * methods toggle the button component or set its tooltip text. The all-buttons overrides extend
 * the base behavior to these four buttons.
 */
using UnityEngine;

public class QuadButtonControllerVisual : DollyGvrBaseControllerVisual
{
    [SerializeField]
    protected ControllerButton _topButton;

    [SerializeField]
    protected ControllerButton _bottomButton;

    [SerializeField]
    protected ControllerButton _leftButton;

    [SerializeField]
    protected ControllerButton _rightButton;

    [SerializeField]
    private bool _alwaysUpdateButtonState;

    /// <summary>
    /// One slot per ButtonType value, indexed by (int)buttonType, which relies on the enum values
    /// running from zero without gaps; a null slot means the button has no action.
    /// </summary>
    protected readonly System.Action[] _buttonActions = new System.Action[System.Enum.GetValues(typeof(PlayerTool.ButtonType)).Length];

    /// <summary>
    /// Does nothing; button states change only through OnTouch.
    /// </summary>
    public override void OnVisualUpdate(bool updateImmediately = false)
    {
    }

    public void OnTouch(PlayerTool.ButtonType type, bool isTouched, bool isPressed)
    {
        if (_topButton != null && _topButton.isActiveAndEnabled)
        {
            _topButton.State = GetState(PlayerTool.ButtonType.Top, type, isTouched, isPressed);
        }
        if (_leftButton != null && _leftButton.isActiveAndEnabled)
        {
            _leftButton.State = GetState(PlayerTool.ButtonType.Left, type, isTouched, isPressed);
        }
        if (_bottomButton != null && _bottomButton.isActiveAndEnabled)
        {
            _bottomButton.State = GetState(PlayerTool.ButtonType.Bottom, type, isTouched, isPressed);
        }
        if (_rightButton != null && _rightButton.isActiveAndEnabled)
        {
            _rightButton.State = GetState(PlayerTool.ButtonType.Right, type, isTouched, isPressed);
        }
    }

    /// <summary>
    /// For example, if Left is touched and pressed and has an action, Left becomes Pressed while
    /// Top becomes Normal; with isTouched false, every button is Normal.
    /// </summary>
    private ControllerButton.SelectionState GetState(PlayerTool.ButtonType buttonType, PlayerTool.ButtonType eventButtonType, bool isTouched, bool isPressed)
    {
        if (isTouched && buttonType == eventButtonType && (_alwaysUpdateButtonState || _buttonActions[(int)buttonType] != null))
        {
            return isPressed ? ControllerButton.SelectionState.Pressed : ControllerButton.SelectionState.Highlighted;
        }

        return ControllerButton.SelectionState.Normal;
    }

    /// <summary>
    /// Disables only the button component and leaves its GameObject active; AllButtonsSetActive is
    /// what hides the objects.
    /// </summary>
    public void LeftButtonSetEnabled(bool buttonEnabled)
    {
        if (_leftButton)
        {
            _leftButton.enabled = buttonEnabled;
        }
    }

    public void SetLeftButtonTooltip(string text)
    {
        if (_leftButton)
        {
            _leftButton.SetText(text);
        }
    }

    public void TopButtonSetEnabled(bool buttonEnabled)
    {
        if (_topButton)
        {
            _topButton.enabled = buttonEnabled;
        }
    }

    public void SetTopButtonTooltip(string text)
    {
        if (_topButton)
        {
            _topButton.SetText(text);
        }
    }

    public void RightButtonSetEnabled(bool buttonEnabled)
    {
        if (_rightButton)
        {
            _rightButton.enabled = buttonEnabled;
        }
    }

    public void SetRightButtonTooltip(string text)
    {
        if (_rightButton)
        {
            _rightButton.SetText(text);
        }
    }

    public void BottomButtonSetEnabled(bool buttonEnabled)
    {
        if (_bottomButton)
        {
            _bottomButton.enabled = buttonEnabled;
        }
    }

    public void SetBottomButtonTooltip(string text)
    {
        if (_bottomButton)
        {
            _bottomButton.SetText(text);
        }
    }

    public override void AllButtonsSetEnabled(bool buttonEnabled)
    {
        base.AllButtonsSetEnabled(buttonEnabled);

        LeftButtonSetEnabled(buttonEnabled);
        TopButtonSetEnabled(buttonEnabled);
        RightButtonSetEnabled(buttonEnabled);
        BottomButtonSetEnabled(buttonEnabled);
    }

    /// <summary>
    /// Unlike the enabled methods, this dereferences each button directly, so all four must be
    /// assigned.
    /// </summary>
    public override void AllButtonsSetActive(bool active)
    {
        base.AllButtonsSetActive(active);

        _leftButton.gameObject.SetActive(active);
        _rightButton.gameObject.SetActive(active);
        _topButton.gameObject.SetActive(active);
        _bottomButton.gameObject.SetActive(active);
    }
}
