/*
 * Test tool that nudges the arm model's added elbow depth and height by 0.01 for each touchpad
 * click and shows the current values in a text mesh. SetDefaultTool clears the tool stack back to
 * its bottom tool.
 */
using UnityEngine;
using App = DollyApp;

public class TestPositionTool : PlayerTool
{
    [SerializeField] private TextMesh _textMesh;

    private const float changeAmount = .01f;
    
    protected override void HandleClick(PlayerTool.ButtonType button, DollyPointerEventData eventData)
    {
        // The as cast yields null when the arm model is another type. Unity's bool check then
        // skips the rest for null or destroyed objects.
        DollyGvrArmModel gvrArm = App.Instance.Player.GvrController.ArmModel as DollyGvrArmModel;

        if (gvrArm)
        {
            // Top and Bottom change depth, Left and Right change height. Two Top clicks starting
            // from 0 give a depth of 0.02. Center changes nothing but still refreshes the text.
            switch (button)
            {
                case ButtonType.Top:
                   gvrArm.addedElbowDepth += changeAmount;
                    break;
                case ButtonType.Bottom:
                    gvrArm.addedElbowDepth -= changeAmount;
                    break;
                case ButtonType.Left:
                    gvrArm.addedElbowHeight -= changeAmount;
                    break;
                case ButtonType.Right:
                    gvrArm.addedElbowHeight += changeAmount;
                    break;
            }

            _textMesh.text = "Added Elbow Depth: " + gvrArm.addedElbowDepth  + "\nAdded Elbow Height: " + gvrArm.addedElbowHeight;
        }
    }

    public void SetDefaultTool()
    {
        App.Instance.ToolStack.ClearAndSetToDefaultTool();
    }
}
