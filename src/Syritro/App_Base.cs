namespace Syritro {
	/// <Summary>
	/// A strongly-typed reference to the current Instance of the app.
	/// This pattern exists to avoid breaking the Unity editor's dynamic
	/// component selector. What we SHOULD do is use the base, non-generic
	/// Syritro.App class instead of duplicating the entire class for each
	/// project. Until then, create an class like the following:
	///
	/// public class MyApp : Syritro.App_Base<MyApp> { }
	///
	/// Assign the prefab's script to MyApp and it will behave as you intend
	/// when callling "MyApp.Instance".
	/// </Summary>
	public abstract class App_Base<T> : App where T : App_Base<T> {
		/// <summary>
		/// The cast is checked at runtime, so this throws InvalidCastException if the live App is
		/// not a T, and returns null before any App has awoken.
		/// </summary>
		public new static T Instance {
			get { return (T)App.Instance; }
		}
	}
}
