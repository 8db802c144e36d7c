using System;
using UnityEngine;

/// <summary>
/// An object that ToggleObjectsForHardwire shows or hides while baking and at runtime.
/// </summary>
[Serializable]
public class ToggleTask
{
    public GameObject GameObject;
    public bool EnabledDuringHardwire;
    public bool EnabledAtRuntime;
}
