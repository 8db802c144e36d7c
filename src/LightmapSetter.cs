/*
 * Applies a stored lightmap index and scale-offset to the sibling MeshRenderer once, in Awake.
 */
using UnityEngine;

[RequireComponent(typeof(MeshRenderer))]
public class LightmapSetter : MonoBehaviour {
	public int LightmapIndex;
	public Vector4 LightmapScaleOffset;

	private void Awake() {
		MeshRenderer mr = GetComponent<MeshRenderer>();
		mr.lightmapIndex = LightmapIndex;
		mr.lightmapScaleOffset = LightmapScaleOffset;
	}
}
