/*
 * Carries a scene name and keyed extras for App navigation; App compares intents by reference, not
 * by value.
 */
using System.Collections;
using System.Collections.Generic;

namespace Syritro {
	/// <summary>
	/// The Intent clas represents a navigation action for the Syritro Application.
	/// Expects to be performed by App.cs
	/// </summary>
	public class Intent : IEnumerable {
		public readonly string SceneName;
		public readonly Dictionary<string, object> Extras = new Dictionary<string, object>();

		public Intent(string sceneName, Dictionary<string, object> extras = null) {
			SceneName = sceneName;
			if (extras != null) {
				// The caller's dictionary is kept, not copied.
				Extras = extras;
			}
		}
		/// <summary>
		/// Throws on a duplicate key, unlike PutExtra; together with IEnumerable it enables
		/// collection initializers.
		/// </summary>
		public void Add(string key, object val) {
			Extras.Add(key, val);
		}
		public void PutExtra(string key, object val) {
			Extras[key] = val;
		}
		/// <summary>
		/// Returns true whenever the key exists, even if the value is not a T and output is null.
		/// </summary>
		public bool TryGetExtra<T>(string key, out T output) where T : class {
			object val;
			if (Extras.TryGetValue(key, out val)) {
				output = val as T;
				return true;
			}
			output = null;
			return false;
		}
		public T GetExtra<T>(string key, T defaultVal) where T : struct {
			object val;
			if (Extras.TryGetValue(key, out val)) {
				return val is T ? (T)val : defaultVal;
			}
			return defaultVal;
		}
		public static implicit operator Intent(string s) {
			return new Intent(s);
		}
		public IEnumerator GetEnumerator() {
			return Extras.GetEnumerator();
		}
	}
}
