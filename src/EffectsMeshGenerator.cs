/*
 * Holds per-object scroll speeds, offsets, blend amount and colour for an effect mesh, and bakes
 * them into a new mesh when EffectsMeshBatcher calls UpdateMesh. Awake turns off probe, shadow and
 * lightmap use on the renderer and remembers the original mesh. UpdateMesh copies that mesh's
 * geometry into a new mesh, writes the same colour and UV-channel data to every vertex, and
 * assigns the result to the MeshFilter. It then forgets the original, so only the first call after
 * Awake has any effect.
 */
using UnityEngine;

[RequireComponent(typeof(MeshFilter))]
[RequireComponent(typeof(MeshRenderer))]
[DisallowMultipleComponent]
public class EffectsMeshGenerator : MonoBehaviour
{
    [Range(-1,1)]
    [SerializeField]
    private float _xSpeed;

    [Range(-1,1)]
    [SerializeField]
    private float _ySpeed;

    [Range(0,1)]
    [SerializeField]
    private float _xOffset;

    [Range(0,1)]
    [SerializeField]
    private float _yOffset;

    [Range(-1,1)]
    [SerializeField]
    private float _blend;

    [Range(-1,1)]
    [SerializeField]
    private float _mulXSpeed;

    [Range(-1,1)]
    [SerializeField]
    private float _mulYSpeed;

    [Range(0,1)]
    [SerializeField]
    private float _mulXOffset;

    [Range(0,1)]
    [SerializeField]
    private float _mulYOffset;

    [SerializeField]
    private MeshFilter _filter;

    [SerializeField]
    public MeshRenderer Renderer;

    [ColorUsage(false)]
    [SerializeField]
    private Color _color = Color.white;

    [System.NonSerialized]
    private Mesh _origMesh;

    /// <summary>
    /// Runs when the component is added or reset in the editor; it expects the renderer to already
    /// have a shared material to copy the colour from.
    /// </summary>
    void Reset()
    {
        _filter = GetComponent<MeshFilter>();
        Renderer = GetComponent<MeshRenderer>();
        _color = Renderer.sharedMaterial.color;
    }

    void Awake()
    {
        Renderer.lightProbeUsage = UnityEngine.Rendering.LightProbeUsage.Off;
        Renderer.reflectionProbeUsage = UnityEngine.Rendering.ReflectionProbeUsage.Off;
        Renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        Renderer.receiveShadows = false;
        Renderer.lightmapIndex = -1;
        Renderer.realtimeLightmapIndex = -1;
        Renderer.additionalVertexStreams = null;
        // Nothing but Awake sets this reference, so UpdateMesh does nothing until Awake has run.
        _origMesh = _filter.sharedMesh;
    }

    /// <summary>
    /// origScale holds main tiling in xy and multiply tiling in zw. scaleOffset and
    /// blendScaleOffset are atlas scale (xy) and offset (zw) for the main and multiply textures.
    /// </summary>
    public void UpdateMesh(Vector4 origScale, Vector4 scaleOffset, Vector4 blendScaleOffset)
    {
        if (_origMesh == null)
        {
            return;
        }

        // Converted to linear space before packing into bytes.
        var color = (Color32) _color.linear;
        var uvSpeed = new Vector4(_xSpeed, _ySpeed, _mulXSpeed, _mulYSpeed);
        // Alpha carries the blend value, which a byte holds only from 0 to 1, so a negative _blend
        // gives 0. Example: 0.5 gives 127.
        color.a = (byte) (255 * Mathf.Clamp01(_blend));

        var colors = new Color32[_origMesh.vertexCount];
        var uvSpeeds = new System.Collections.Generic.List<Vector4>(_origMesh.vertexCount);
        var uvs = new System.Collections.Generic.List<Vector4>(_origMesh.vertexCount);
        var uvMuls = new System.Collections.Generic.List<Vector4>(_origMesh.vertexCount);
        var uvMulOffsets = new System.Collections.Generic.List<Vector4>(_origMesh.vertexCount);

        // The check runs before GetUVs, which needs a readable mesh.
        if (!_origMesh.isReadable)
        {
            throw new System.Exception("mesh not marked isReadable");
        }
        _origMesh.GetUVs(0, uvs);

        scaleOffset = new Vector4(
            scaleOffset.x / origScale.x, scaleOffset.y / origScale.y, scaleOffset.z, scaleOffset.w);

        blendScaleOffset = new Vector4(blendScaleOffset.x / origScale.z, blendScaleOffset.y / origScale.w, blendScaleOffset.z, blendScaleOffset.w);

        // Channel 0 keeps the main UV in xy and a second copy for the multiply texture in zw, each
        // scaled by its tiling and shifted by its offset. Example: UV (0.5,1) with tiling
        // (2,1,1,1) and main x offset 0.1 becomes (1.1, 1, 0.5, 1).
        for (int i = 0; i < colors.Length; ++i)
        {
            colors[i] = color;
            uvSpeeds.Add(uvSpeed);
            uvMulOffsets.Add(scaleOffset);
            uvMuls.Add(blendScaleOffset);

            var orig = (Vector2)uvs[i];
            uvs[i] = new Vector4(origScale.x * orig.x + _xOffset, origScale.y * orig.y + _yOffset, origScale.z * orig.x + _mulXOffset, origScale.w * orig.y + _mulYOffset);
        }

        // A new mesh is built rather than editing the original, so the shared source mesh is left
        // as it was.
        var mesh = new Mesh
        {
            name = _origMesh.name + "updated",
            vertices = _origMesh.vertices,
            triangles = _origMesh.triangles,
            normals = _origMesh.normals
        };
        // UV channel 1 holds scroll speeds, channel 2 holds the main atlas scale and offset, and
        // channel 3 holds the multiply atlas scale and offset.
        mesh.SetUVs(0, uvs);
        mesh.SetUVs(1, uvSpeeds);
        mesh.SetUVs(2, uvMulOffsets);
        mesh.SetUVs(3, uvMuls);
        mesh.colors32 = colors;
        // Passing false keeps the new mesh readable on the CPU.
        mesh.UploadMeshData(false);
        _filter.sharedMesh = mesh;

        // Clearing the reference makes later calls return early instead of rebuilding the mesh.
        _origMesh = null;
    }
}
