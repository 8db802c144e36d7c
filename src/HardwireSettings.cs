/*
 * Holds capture settings as a ScriptableObject asset. Hardwire and HardwireManager each reference
 * one through a field marked with HardwireSettingsPropertyAttribute.
 */
using UnityEngine;

public class HardwireSettings : ScriptableObject {
	[Header("Legacy Hardwire Settings")]
	public Color32 BackgroundColor;
	[Tooltip("true: bake out as the UV of 6x1 texure\nfalse: set the uv to the relative vertex position for use with SamplerCube shaders")]
	public bool BakeCubemapUv;
	public bool CombineMesh = false;
	public UnityEngine.Material CubemapMaterial;
	public UnityEngine.Material MeshIdMaterial;
	public Camera SceneCamera;
	public Cubemap SceneCubemap;
	public UnityEngine.Material SkyboxMaterial;
	public UnityEngine.Material VertexIdMaterial;
	
	[Header("Seurat Settings")]
	public Shader SeuratShader;

	[Tooltip("Flags for softserve.exe")]
	public string[] SoftServeCommandFlags;
	
	[Header("General Settings")]
	public bool CleanupSelf = true;
	public bool CaptureNewColorCubemap = true;
	public CameraClearFlags ClearFlags = CameraClearFlags.Skybox;
	[Range(32, 4096)]
	public int CubemapSize = 1024;
	[Tooltip("IPD used when sampling with eye separation (meters)")]
	public float EyeSeparation = 0.065f;
	[Range(32, 4096)]
	public int SampleTextureSize = 1024;
	[Tooltip("Take multiple samples at each node to account for eye separation (12x sample time)")]
	public bool SampleWithEyeSeparation = true;
	public bool SimplifyMesh = true;
	public bool UpdateCubemapMeshChannel = true;
	public bool UseCubemapMaterial = true;
	public PositionSampleCount SamplesPerFace = PositionSampleCount.k32;
	public CubeFaceResolution CenterResolution = CubeFaceResolution.k2048;
	public CubeFaceResolution Resolution = CubeFaceResolution.k1024;
}
