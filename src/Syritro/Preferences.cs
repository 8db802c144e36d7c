using System;
using System.Collections.Generic;
using UnityEngine;

namespace Syritro {
	/// <summary>
	/// The App's preference assets. The App makes runtime copies of them when it starts, so that
	/// changes made while playing never touch the assets.
	/// </summary>
	public class Preferences : ScriptableObject {
		[SerializeField] private List<PrefScriptableObject> _preferences = new List<PrefScriptableObject>();

		[NonSerialized] private List<PrefScriptableObject> _runtimePreferences;

		public void InstantiateRuntimePrefs() {
			_runtimePreferences = new List<PrefScriptableObject>();
			foreach (var preference in _preferences) {
				if (preference != null) {
					_runtimePreferences.Add(Instantiate(preference));
				}
			}
		}

		public T GetPreference<T>() where T : PrefScriptableObject {
			return (T)GetPreference(typeof(T));
		}

		public PrefScriptableObject GetPreference(Type type) {
			foreach (var preference in _runtimePreferences) {
				if (type.IsInstanceOfType(preference)) {
					return preference;
				}
			}
			return null;
		}
	}
}
