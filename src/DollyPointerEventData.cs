/*
 * Extends Unity's PointerEventData with an orientation, touch position, drag direction and swipe
 * vectors, long-press timing, up and long-press eligibility flags, and a raycast result list.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public class DollyPointerEventData : PointerEventData
{
    public Quaternion Orientation { get; set; }
    public Vector2 TouchPosition { get; set; }
    public Vector2 DragDirection { get; set; }
    public Vector2 Swipe { get; set; }
    public bool longPressing { get; set; }
    public float CurrentLongPressTime { get; set; }
    public float LongPressTime { get; set; }
    public bool eligibleForUp { get; set; }
    public bool eligibleForLongPressRelease { get; set; }
    public bool eligibleForLongPress { get; set; }
    public List<RaycastResult> RaycastResultCache { get; set; }

    /// <summary>
    /// The constructor sets identity orientation, zero touch position and swipe, and the given
    /// long-press time. It also allocates the raycast list. Only eligibleForLongPress starts true;
    /// the other flags and CurrentLongPressTime keep their false or zero defaults.
    /// </summary>
    public DollyPointerEventData(EventSystem eventSystem, float longPressTime)
        : base(eventSystem)
    {
        Orientation = Quaternion.identity;
        TouchPosition = Vector2.zero;
        Swipe = Vector2.zero;
        LongPressTime = longPressTime;
        eligibleForLongPress = true;
        RaycastResultCache = new List<RaycastResult>();
    }
}
