using UnityEngine;

namespace Syritro {
	/// <summary>
	/// A preference asset held by Preferences.
	/// </summary>
	public abstract class PrefScriptableObject : ScriptableObject {
	}
}
