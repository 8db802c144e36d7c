using UnityEngine;

/// <summary>
/// Also runs in the editor, outside play mode.
/// </summary>
[ExecuteInEditMode]
public class HardwiredAsset : MonoBehaviour {
	public UnityEngine.Material CubemapMaterial;

	public Material SkyboxMaterial;

	/// <summary>
	/// Nothing in the project reads or writes this value.
	/// </summary>
	public Vector3 NodePosition;
}
