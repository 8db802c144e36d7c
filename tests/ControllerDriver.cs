using Stubs;
using UnityEngine;

/// <summary>
/// Uses the controller as a player would, through the Google VR stand-in, one frame at a time.
/// </summary>
public static class ControllerDriver
{
    public static readonly Vector2 Center = new Vector2(0.5f, 0.5f);

    /// <summary>
    /// Puts the target where the current tool's laser points, the given distance away.
    /// </summary>
    public static void PointAt(GameObject target, float distance = 2f)
    {
        var laser = DollyGvrPointerInputModule.Pointer.transform;
        target.transform.position = laser.position + laser.forward * distance;
        Host.Frame();
    }

    /// <summary>
    /// Puts the target in front of the head, the given distance away.
    /// </summary>
    public static void LookAt(GameObject target, float distance = 2f)
    {
        var head = Camera.main.transform;
        target.transform.position = head.position + head.forward * distance;
        Host.Frame();
    }

    public static void Click(Vector2? touchPosition = null)
    {
        GvrHost.IsTouching = true;
        GvrHost.TouchPos = touchPosition ?? Center;
        GvrHost.ClickButton = true;
        Host.Frame();
        GvrHost.ClickButton = false;
        GvrHost.IsTouching = false;
        Host.Frame();
    }

    public static void HoldClick(float seconds)
    {
        GvrHost.ClickButton = true;
        Host.RunSeconds(seconds);
    }

    public static void Release()
    {
        GvrHost.ClickButton = false;
        GvrHost.AppButton = false;
        Host.Frame();
    }

    public static void AppClick()
    {
        GvrHost.AppButton = true;
        Host.Frame();
        GvrHost.AppButton = false;
        Host.Frame();
    }

    public static void HoldApp(float seconds)
    {
        GvrHost.AppButton = true;
        Host.RunSeconds(seconds);
    }

    /// <summary>
    /// Slides a finger across the touchpad from one position to another in a few frames.
    /// </summary>
    public static void Swipe(Vector2 from, Vector2 to)
    {
        GvrHost.IsTouching = true;
        for (var i = 0; i <= 4; i++)
        {
            GvrHost.TouchPos = Vector3.Lerp(from, to, i / 4f);
            Host.Frame();
        }
        GvrHost.IsTouching = false;
        Host.Frame();
    }
}
