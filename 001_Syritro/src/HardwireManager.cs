using UnityEngine;

/// <summary>
/// A manager class for the Hardwire system it is intended that users will trigger sample capture through the editor UI 
/// so in game use of this object will be basic.
/// </summary>
public class HardwireManager : MonoBehaviour {
	[HardwireSettingsProperty]
	public HardwireSettings SceneHardwireSettings;

	/// <summary>
	/// SendMessage reaches only components on this same GameObject, not its children.
	/// </summary>
	public void RunStarts() {
		SendMessage("OnHardwireStart", SendMessageOptions.DontRequireReceiver);
	}

	public void RunCompletions() {
		SendMessage("OnHardwireComplete", SendMessageOptions.DontRequireReceiver);
	}

	/// <summary>
	/// Empty; calling this does nothing.
	/// </summary>
	public void LoadSecondaryScenes() {
	}
}
