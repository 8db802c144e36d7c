using System;
using UnityEngine;

/// <summary>
/// Simple data structure for managing Hardwired asset scenes
/// </summary>
[Serializable]
public class HardwireAssetData {
	/// <summary>
	/// A hash string; nothing in the project reads or writes it.
	/// </summary>
	public string MasterSceneHash;
}
