/*
 * Replaces the object's mesh at play time with a generated mesh in which each source vertex
 * becomes a two-triangle quad whose four corners all sit at that vertex, so any visible shape has
 * to come from how the material uses the per-corner UVs. Awake builds the mesh once, unless one is
 * already serialized, and swaps it in only while playing; in edit mode it hides the renderer
 * instead. Start then stretches the mesh bounds upward by the material's _RainSpawnHeight value,
 * and OnDrawGizmos draws those bounds as a cyan box.
 */
using System.Collections.Generic;
using UnityEngine;

[ExecuteInEditMode]
[RequireComponent(typeof(MeshFilter))]
[RequireComponent(typeof(MeshRenderer))]
public class RainVolume : MonoBehaviour
{
    [SerializeField] private MeshFilter _filter;
    [SerializeField] private MeshRenderer _renderer;

    [SerializeField] private Mesh _generatedMesh;

    private void Reset()
    {
        // Reset runs when the component is added or reset in the editor, so both required
        // components are cached before Awake uses them.
        _filter = GetComponent<MeshFilter>();
        _renderer = GetComponent<MeshRenderer>();
    }

    private void Awake()
    {
        // A mesh saved in the serialized field is reused, so the random values stay fixed across
        // loads.
        if (_generatedMesh == null)
        {
            // Create the new mesh
            _generatedMesh = new Mesh();

            List<Vector3> verts = new List<Vector3>();
            List<int> indices = new List<int>();
            List<Vector4> uvs = new List<Vector4>();

            // For each vertex in the source mesh, generate a rain quad with a random offset
            foreach (Vector3 vert in _filter.sharedMesh.vertices)
            {
                AppendRainVert(vert, verts, indices, uvs);
            }

            _generatedMesh.name = _filter.sharedMesh.name + "(Generated)";
            _generatedMesh.SetVertices(verts);
            _generatedMesh.SetTriangles(indices, 0);
            _generatedMesh.SetUVs(0, uvs);
            // Passing true frees the CPU-side copy, so the vertex data can no longer be read back
            // from script.
            _generatedMesh.UploadMeshData(true);
        }

        if (Application.isPlaying)
        {
            // Only the shared mesh reference changes; the source mesh asset itself is left as it
            // is.
            _filter.sharedMesh = _generatedMesh;
            _renderer.enabled = true;
        }
        else
        {
            _renderer.enabled = false;
        }
    }

    private void AppendRainVert(Vector3 start, List<Vector3> verts, List<int> indices, List<Vector4> uvs)
    {
        Vector3 outVert = start;
        Vector3 backLeft = start;
        Vector3 backRight = start;
        Vector3 forwardRight = start;

        verts.Add(outVert);
        verts.Add(backLeft);
        verts.Add(backRight);
        verts.Add(forwardRight);

        float rand = UnityEngine.Random.value;

        // Each corner gets a different xy offset pattern, but all four share one random z value,
        // which sets that quad apart from the others. Vector3 values convert with w set to 0.
        Vector4 forwardRightUV = new Vector3(0.0f, 1.0f, rand);
        Vector4 backLeftUV = new Vector3(0.0f, -0.25f, rand);
        Vector4 backRightUV = new Vector4(1.0f, 0.0f, rand);
        Vector4 outUV = new Vector4(-1.0f, 0.0f, rand);

        // UVs pair with positions by index: quad vertex 0 gets (1,0), vertex 1 gets (0,1), vertex
        // 2 gets (-1,0) and vertex 3 gets (0,-0.25).
        uvs.Add(backRightUV);
        uvs.Add(forwardRightUV);
        uvs.Add(outUV);
        uvs.Add(backLeftUV);

        // Indices count back from the list end, so for the first quad (verts.Count 4) the
        // triangles are 0,2,1 and 0,3,2.
        indices.Add(verts.Count - 4);
        indices.Add(verts.Count - 2);
        indices.Add(verts.Count - 3);

        indices.Add(verts.Count - 4);
        indices.Add(verts.Count - 1);
        indices.Add(verts.Count - 2);
    }

    // Move the bounds up to cover the entire rain volume
    private void Start()
    {
        if (_generatedMesh == null)
        {
            return;
        }

        gameObject.isStatic = false;

        float rainHeight = _renderer.sharedMaterial.GetFloat("_RainSpawnHeight");
        Vector3 offset = new Vector3(0.0f, rainHeight, 0.0f);
        Bounds newVolumeBounds = _generatedMesh.bounds;
        // Expand grows the box by half the offset on each side, and moving the centre up by half
        // keeps the bottom in place. For example, y from 0 to 2 with height 10 becomes -5 to 7,
        // then 0 to 12.
        newVolumeBounds.Expand(offset);
        newVolumeBounds.center += offset * 0.5f;
        _generatedMesh.bounds = newVolumeBounds;

        gameObject.isStatic = true;
    }

    private void OnDrawGizmos()
    {
        if (_generatedMesh != null)
        {
            Gizmos.color = Color.cyan;
            Bounds modelBounds = _generatedMesh.bounds;

            // bounds center are local, but gizmos are in world space
            Vector3 offset = modelBounds.center;
            // Centre and size are scaled by the world scale and placed at the world position;
            // rotation is not applied.
            offset.Scale(transform.lossyScale);

            Vector3 scale = modelBounds.size;
            scale.Scale(transform.lossyScale);

            Gizmos.DrawWireCube(offset + transform.position, scale);
        }
    }
}
