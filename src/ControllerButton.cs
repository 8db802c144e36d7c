/*
 * Shows one of four images for a button's selection state and forwards localized tooltip text.
 * Enabling the component sets Normal and disabling sets Disabled. The State setter redraws only on
 * a real change, activating the matching image and deactivating the rest.
 */
using UnityEngine;
using UnityEngine.UI;

public class ControllerButton : MonoBehaviour, IConversationButton
{
    public enum SelectionState
    {
        Normal,
        Highlighted,
        Pressed,
        Disabled,
    }

    /// <summary>
    /// Starts as Disabled, so the first OnEnable is a real change and draws the Normal image.
    /// </summary>
    private SelectionState _state = SelectionState.Disabled;

    [SerializeField]
    private Image _normalImage;
    [SerializeField]
    private Image _highlightImage;
    [SerializeField]
    private Image _pressedImage;
    [SerializeField]
    private Image _disabledImage;
    [SerializeField]
    private DollyGvrTooltip _tooltip;

    public SelectionState State
    {
        get
        {
            return _state;
        }

        set
        {
            if (_state == value)
            {
                return;
            }

            _state = value;

            OnStateChange();
        }
    }

    private void OnEnable()
    {
        State = SelectionState.Normal;
    }

    private void OnDisable()
    {
        State = SelectionState.Disabled;
    }

    /// <summary>
    /// An unassigned image slot is skipped; the assigned ones are toggled so at most one is active.
    /// </summary>
    private void OnStateChange()
    {
        if (_normalImage != null)
        {
            _normalImage.gameObject.SetActive(State == SelectionState.Normal);
        }

        if (_highlightImage != null)
        {
            _highlightImage.gameObject.SetActive(State == SelectionState.Highlighted);
        }

        if (_pressedImage != null)
        {
            _pressedImage.gameObject.SetActive(State == SelectionState.Pressed);
        }

        if (_disabledImage != null)
        {
            _disabledImage.gameObject.SetActive(State == SelectionState.Disabled);
        }
    }

    /// <summary>
    /// text is a localization key; nothing happens unless the tooltip, the app and its localization
    /// all exist.
    /// </summary>
    public void SetText(string text)
    {
        if (_tooltip != null && DollyApp.Instance && DollyApp.Instance.Localization)
        {
            _tooltip.SetText(DollyApp.Instance.Localization[text]);
        }
    }
}
