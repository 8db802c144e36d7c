using System.Collections;

namespace Syritro {
	/// <summary>
	/// A child of the App whose routine the App runs, together with the others, when it starts.
	/// </summary>
	public interface IAppRunRoutineOnStart {
		IEnumerator AfterAppStart();
	}
}
