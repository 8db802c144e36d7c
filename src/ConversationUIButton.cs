/*
 * Wraps a Button and its child Text label. Reset wires both in the editor, and EnableButton
 * toggles interactivity while tinting the label with the button's disabled or normal color.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Button))]
public class ConversationUIButton : MonoBehaviour
{
    public Button Button;
    public Text Text;

    private void Reset()
    {
        Button = GetComponent<Button>();
        var text = transform.Find("Text");
        if (text)
        {
            Text = text.GetComponent<Text>();
        }
    }

    public void EnableButton(bool enableButton)
    {
        Button.interactable = enableButton;
        Text.color = !enableButton ? Button.colors.disabledColor : Button.colors.normalColor;
    }
}
