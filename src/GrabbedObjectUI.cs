/*
 * Shows the held-object hints for the touchpad and the app button. Each hint has an active sprite,
 * an inactive sprite and a text label. Setting a hint toggles these parts and, with a non-empty
 * key, loads localized text. An empty key keeps the previous text. The container object is shown
 * while either active sprite is active. UpdateActive reads both active sprites, so those two
 * references must be assigned even though the setters check them for null.
 */
using UnityEngine;
using UnityEngine.Serialization;

public class GrabbedObjectUI : MonoBehaviour
{
    [SerializeField] GameObject _uiGameObject = null;
    [SerializeField] SpriteRenderer _appButtonSpriteActive = null;
    [SerializeField] SpriteRenderer _appButtonSpriteInactive = null;
    [SerializeField] TextMesh _appButtonText = null;
    [SerializeField] SpriteRenderer _touchpadSpriteActive = null;
    [SerializeField] SpriteRenderer _touchpadSpriteInactive = null;
    [SerializeField] TextMesh _touchpadText = null;

    void Start()
    {
        SetOff();
    }

    public void SetOff()
    {
        SetTouchpad(false);
        SetApp(false);
    }

    public void SetTouchpad(bool active) {
        SetTouchpad(active, string.Empty);
    }

    public void SetTouchpad(bool active, string touchpadKey)
    {
        if (_touchpadSpriteActive != null)
        {
            _touchpadSpriteActive.gameObject.SetActive(active);
        }

        if (_touchpadSpriteInactive != null)
        {
            _touchpadSpriteInactive.gameObject.SetActive(!active);
        }

        if (_touchpadText != null)
        {
            _touchpadText.gameObject.SetActive(active);
            // Text changes only when a key is given and both the app and its localization exist,
            // so SetOff leaves the old labels in place.
            if (!string.IsNullOrEmpty(touchpadKey) && DollyApp.Instance && DollyApp.Instance.Localization)
            {
                _touchpadText.text = DollyApp.Instance.Localization[touchpadKey];
            }
        }

        UpdateActive();
    }

    public void SetApp(bool active) {
        SetApp(active, string.Empty);
    }

    public void SetApp(bool active, string appKey)
    {
        if (_appButtonSpriteActive != null)
        {
            _appButtonSpriteActive.gameObject.SetActive(active);
        }

        if (_appButtonSpriteInactive != null)
        {
            _appButtonSpriteInactive.gameObject.SetActive(!active);
        }

        if (_appButtonText != null)
        {
            _appButtonText.gameObject.SetActive(active);
            if (!string.IsNullOrEmpty(appKey) && DollyApp.Instance && DollyApp.Instance.Localization)
            {
                _appButtonText.text = DollyApp.Instance.Localization[appKey];
            }
        }

        UpdateActive();
    }

    void UpdateActive()
    {
        // E.g. touchpad active and app inactive keeps the container shown; it hides only when both
        // are off.
        if (_touchpadSpriteActive.gameObject.activeSelf || _appButtonSpriteActive.gameObject.activeSelf)
            _uiGameObject.SetActive(true);
        else
            _uiGameObject.SetActive(false);
    }
}
