// Stand-in for the Google VR SDK's controller and headset (a device): the controller state that the host sets, sampled each frame with its down/up edges and the two update events; the head answers from the main camera.
using System;
using System.Collections.Generic;
using Stubs;
using UnityEngine;



public static class GvrControllerInput
{
    public static event Action OnControllerInputUpdated;
    public static event Action OnPostControllerInputUpdated;

    public static Quaternion Orientation => GvrHost.Now.Orientation;
    public static bool ClickButton => GvrHost.Now.Click;
    public static bool ClickButtonDown => GvrHost.Now.Click && !GvrHost.Before.Click;
    public static bool ClickButtonUp => !GvrHost.Now.Click && GvrHost.Before.Click;
    public static bool AppButton => GvrHost.Now.App;
    public static bool AppButtonDown => GvrHost.Now.App && !GvrHost.Before.App;
    public static bool AppButtonUp => !GvrHost.Now.App && GvrHost.Before.App;
    public static bool IsTouching => GvrHost.Now.Touch;
    public static bool TouchDown => GvrHost.Now.Touch && !GvrHost.Before.Touch;
    public static bool TouchUp => !GvrHost.Now.Touch && GvrHost.Before.Touch;
    public static Vector2 TouchPos => GvrHost.Now.TouchPos;
    public static bool Recentered => GvrHost.Now.Recentered;

    internal static void Raise()
    {
        OnControllerInputUpdated?.Invoke();
        OnPostControllerInputUpdated?.Invoke();
    }

    internal static void ClearEvents()
    {
        OnControllerInputUpdated = null;
        OnPostControllerInputUpdated = null;
    }
}

public static class GvrHeadset
{
    public static bool SupportsPositionalTracking => GvrHost.SupportsPositionalTracking;
}

public static class GvrVRHelpers
{
    public static Quaternion GetHeadRotation()
    {
        var cam = Camera.main;
        return cam != null ? cam.transform.localRotation : Quaternion.identity;
    }
}

public class GvrRecenterOnlyController : MonoBehaviour
{
    private void Update()
    {
        var cam = Camera.main;
        if (GvrControllerInput.Recentered && cam != null)
            transform.localRotation = Quaternion.Euler(0f, -cam.transform.localRotation.eulerAngles.y, 0f);
    }

    private void OnDisable()
    {
        transform.localRotation = Quaternion.identity;
    }
}

namespace Stubs
{
    public static class GvrHost
    {
        public static Quaternion Orientation = Quaternion.identity;
        public static bool ClickButton, AppButton, IsTouching;
        public static Vector2 TouchPos = new Vector2(0.5f, 0.5f);
        public static bool SupportsPositionalTracking;
        public static readonly Dictionary<string, long> VideoDurations = new Dictionary<string, long>();
        public static readonly HashSet<string> GrantedPermissions = new HashSet<string>();
        public static readonly List<string[]> PermissionRequests = new List<string[]>();

        private static bool _recenterRequested;

        internal struct Sample
        {
            public Quaternion Orientation;
            public bool Click, App, Touch, Recentered;
            public Vector2 TouchPos;
        }

        internal static Sample Now, Before;

        static GvrHost()
        {
            Host.ResetHooks += Reset;
            Host.BeforeUpdate += Tick;
            Now = Take();
        }

        public static void Recenter() { _recenterRequested = true; }

        private static Sample Take()
        {
            var s = new Sample
            {
                Orientation = Orientation, TouchPos = TouchPos,
                Click = ClickButton, App = AppButton, Touch = IsTouching,
                Recentered = _recenterRequested
            };
            _recenterRequested = false;
            return s;
        }

        private static void Tick()
        {
            Before = Now;
            Now = Take();
            GvrControllerInput.Raise();
        }

        private static void Reset()
        {
            Orientation = Quaternion.identity;
            ClickButton = AppButton = IsTouching = SupportsPositionalTracking = _recenterRequested = false;
            TouchPos = new Vector2(0.5f, 0.5f);
            Before = Now = Take();
            GvrControllerInput.ClearEvents();
            VideoDurations.Clear();
            GrantedPermissions.Clear();
            PermissionRequests.Clear();
            Host.BeforeUpdate += Tick;
        }
    }
}
