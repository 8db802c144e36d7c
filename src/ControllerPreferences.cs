/*
 * Preference asset of tuning values for the handheld controller: the pointing-up angle, curves and
 * times for returning or moving grabbed objects, and gun cooldown, clip size, reload and
 * auto-reload options.
 */
using Syritro;
using UnityEngine;

[System.Serializable]
public class ControllerPreferences : PrefScriptableObject
{
    /// <summary>
    /// Range only limits editing in the inspector to 0–180 degrees; values assigned from code are
    /// not clamped.
    /// </summary>
    [Preference, Range(0f, 180f), Tooltip("The angle between the controller and up that considers the controller to be pointing up.")] public float ControllerPointingUpAngle;
    [Preference, Tooltip("Curve for releasing grabable objects.")] public AnimationCurve ReturnToOriginCurve;
    [Preference, Tooltip("Time it takes to return grabbed object back to origin after releasing.")] public float ReturnToOriginTime;
    [Preference, Tooltip("Curve for moving object to position.")] public AnimationCurve MoveToPositionCurve;
    [Preference, Tooltip("Curve for moving object to position.")] public AnimationCurve MoveToInitialPositionCurve;

    [Preference, Tooltip("Time it takes until the gun can be fired again")] public float GunCooldown;  
    [Preference, Tooltip("Number of bullets before needing to reload.")] public int GunClipSize;
    [Preference, Tooltip("Time it takes to reload the gun.")] public float GunReloadTime;
    [Preference, Tooltip("Time between shots before before the gun auto reloads.")] public float AutoReloadTime;
    [Preference, Tooltip("Automatically ready gun when auto reloading.")] public bool ReadyGunDuringAutoReload;
}
