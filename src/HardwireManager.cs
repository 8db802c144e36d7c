using UnityEngine;

/// <summary>
/// A manager class for the Hardwire system it is intended that users will trigger sample capture through the editor UI 
/// so in game use of this object will be basic.
/// </summary>
public class HardwireManager : MonoBehaviour {
	[HardwireSettingsProperty]
	public HardwireSettings SceneHardwireSettings;

	/// <summary>
	/// The message reaches every active object of this manager's scene.
	/// </summary>
	public void RunStarts() {
		foreach (var root in gameObject.scene.GetRootGameObjects())
			root.BroadcastMessage("OnHardwireStart", SendMessageOptions.DontRequireReceiver);
	}

	public void RunCompletions() {
		foreach (var root in gameObject.scene.GetRootGameObjects())
			root.BroadcastMessage("OnHardwireComplete", SendMessageOptions.DontRequireReceiver);
	}

	/// <summary>
	/// Empty; calling this does nothing.
	/// </summary>
	public void LoadSecondaryScenes() {
	}
}
