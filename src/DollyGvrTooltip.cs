using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The text of a controller button's tooltip.
/// </summary>
public class DollyGvrTooltip : MonoBehaviour
{
    [SerializeField] private Text _text;

    public void SetText(string text)
    {
        _text.text = text;
    }
}
