using System;

namespace Syritro {
	/// <summary>
	/// Marks a field of a PrefScriptableObject as a preference.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field)]
	public class PreferenceAttribute : Attribute {
	}
}
