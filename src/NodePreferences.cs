using System;
using Syritro;

/// <summary>
/// Preferences for customizing node behavior.
/// </summary>
[Serializable]
public class NodePreferences : PrefScriptableObject
{
}
