using UnityEngine;

/// <summary>
/// A simple property attribute to get Hardwire configurations through the 
/// system.
/// </summary>
public class HardwireSettingsPropertyAttribute : PropertyAttribute { }
