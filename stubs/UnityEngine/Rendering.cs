// Stand-in for UnityEngine's rendering classes (renderers, materials, shaders, textures, meshes, cameras, probes): data only, nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;
using Stubs;
using UnityEngine;
using UnityEngine.Rendering;

namespace UnityEngine.Rendering
{
    public enum LightProbeUsage { Off = 0, BlendProbes = 1 }
    public enum ReflectionProbeUsage { Off = 0, BlendProbes = 1 }
    public enum ShadowCastingMode { Off = 0, On = 1 }
}

namespace UnityEngine
{
    public enum CameraClearFlags { Skybox = 1, SolidColor = 2 }
    public enum FilterMode { Point, Bilinear }
    public enum TextureFormat { RGBA32 = 4, ASTC_RGBA_6x6 = 56 }

    public class Renderer : Component
    {
        private Material[] _materials = new Material[0];
        [NonSerialized] private readonly HashSet<Material> _instances = new HashSet<Material>();
        private MaterialPropertyBlock _block;

        public bool enabled { get; set; } = true;
        /// <summary>
        /// This is true whenever the renderer is enabled and its object is active. Unity's
        /// isVisible is true only while some camera actually renders the renderer.
        /// </summary>
        public bool isVisible { get { return enabled && gameObject.activeInHierarchy; } }
        public LightProbeUsage lightProbeUsage { get; set; } = LightProbeUsage.BlendProbes;
        public ReflectionProbeUsage reflectionProbeUsage { get; set; } = ReflectionProbeUsage.BlendProbes;
        public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;
        public bool receiveShadows { get; set; } = true;
        public int lightmapIndex { get; set; } = -1;
        public int realtimeLightmapIndex { get; set; } = -1;
        public Vector4 lightmapScaleOffset { get; set; } = new Vector4(1, 1, 0, 0);

        public Material sharedMaterial
        {
            get { return _materials.Length > 0 ? _materials[0] : null; }
            set { _materials = _materials.Length == 0 ? new Material[1] : (Material[])_materials.Clone(); _materials[0] = value; }
        }
        public Material[] sharedMaterials { get { return (Material[])_materials.Clone(); } set { _materials = (Material[])(value ?? new Material[0]).Clone(); } }
        public Material material { get { return _materials.Length == 0 ? null : Instance(0); } }
        public Material[] materials { get { for (int i = 0; i < _materials.Length; i++) Instance(i); return (Material[])_materials.Clone(); } }

        private Material Instance(int i)
        {
            var m = _materials[i];
            if (m == null || _instances.Contains(m)) return m;
            m = new Material(m) { name = m.name + " (Instance)" };
            _instances.Add(m);
            return _materials[i] = m;
        }

        public void GetPropertyBlock(MaterialPropertyBlock dest) { dest.Values.Clear(); if (_block != null) foreach (var p in _block.Values) dest.Values[p.Key] = p.Value; }
        public void SetPropertyBlock(MaterialPropertyBlock properties)
        {
            _block = properties == null ? null : new MaterialPropertyBlock();
            if (properties != null) foreach (var p in properties.Values) _block.Values[p.Key] = p.Value;
        }
    }

    public class MeshRenderer : Renderer
    {
        public Mesh additionalVertexStreams { get; set; }
    }

    public class SkinnedMeshRenderer : Renderer { }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
    }

    public class MaterialPropertyBlock
    {
        internal readonly Dictionary<int, object> Values = new Dictionary<int, object>();
        public void SetColor(int nameID, Color value) { Values[nameID] = value; }
    }

    public class Material : Object
    {
        private Dictionary<int, object> _props = new Dictionary<int, object>();
        private static readonly int ColorId = Shader.PropertyToID("_Color"), MainTexId = Shader.PropertyToID("_MainTex");

        public Material(Shader shader) { this.shader = shader; }
        public Material(Material source)
        {
            name = source.name;
            shader = source.shader;
            _props = new Dictionary<int, object>(source._props);
        }

        public Shader shader { get; set; }
        public Color color { get { return Get<Color>(ColorId); } set { _props[ColorId] = value; } }
        public Texture mainTexture { get { return Get<Texture>(MainTexId); } set { _props[MainTexId] = value; } }
        public Vector2 mainTextureScale { get { return GetTextureScale(MainTexId); } }
        public Vector2 mainTextureOffset { get { return GetTextureOffset(MainTexId); } }

        public void SetFloat(string name, float value) { _props[Shader.PropertyToID(name)] = value; }
        public float GetFloat(string name) { return Get<float>(Shader.PropertyToID(name)); }
        public void SetColor(string name, Color value) { _props[Shader.PropertyToID(name)] = value; }
        public void SetTexture(string name, Texture value) { _props[Shader.PropertyToID(name)] = value; }
        public Texture GetTexture(int nameID) { return Get<Texture>(nameID); }
        public void SetMatrixArray(string name, Matrix4x4[] values) { _props[Shader.PropertyToID(name)] = (Matrix4x4[])values.Clone(); }
        public Matrix4x4[] GetMatrixArray(string name) { return Get<Matrix4x4[]>(Shader.PropertyToID(name)); }
        public Vector2 GetTextureScale(int nameID) { var st = ST(nameID); return new Vector2(st.x, st.y); }
        public Vector2 GetTextureOffset(int nameID) { var st = ST(nameID); return new Vector2(st.z, st.w); }
        public void SetTextureOffset(string name, Vector2 value)
        {
            var id = Shader.PropertyToID(name + "_ST");
            var st = ST(Shader.PropertyToID(name));
            _props[id] = new Vector4(st.x, st.y, value.x, value.y);
        }

        private Vector4 ST(int nameID) { return _props.TryGetValue(Shader.PropertyToID(Shader.NameOf(nameID) + "_ST"), out var v) ? (Vector4)v : new Vector4(1, 1, 0, 0); }
        private T Get<T>(int id) { return _props.TryGetValue(id, out var v) && v is T t ? t : default(T); }

        internal override Object CloneObject()
        {
            var c = (Material)base.CloneObject();
            c._props = new Dictionary<int, object>(_props);
            return c;
        }
    }

    public class Shader : Object
    {
        private static readonly Dictionary<string, int> Ids = new Dictionary<string, int>();
        private static readonly List<string> Names = new List<string>();
        private static readonly Dictionary<string, Shader> Found = new Dictionary<string, Shader>();
        private static readonly Dictionary<int, float> GlobalFloats = new Dictionary<int, float>();

        static Shader() { Host.ResetHooks += () => GlobalFloats.Clear(); }

        public static int PropertyToID(string name)
        {
            lock (Ids)
            {
                if (Ids.TryGetValue(name, out var id)) return id;
                Names.Add(name);
                return Ids[name] = Names.Count;
            }
        }
        internal static string NameOf(int id) { lock (Ids) return id > 0 && id <= Names.Count ? Names[id - 1] : ""; }

        /// <summary>
        /// Any name gives a shader here; an unknown name creates and caches a new one. Unity
        /// returns null for a shader name it cannot find.
        /// </summary>
        public static Shader Find(string name) { return Found.TryGetValue(name, out var s) && s ? s : Found[name] = new Shader { name = name }; }
        public static void SetGlobalFloat(string name, float value) { GlobalFloats[PropertyToID(name)] = value; }
        public static float GetGlobalFloat(string name) { return GlobalFloats.TryGetValue(PropertyToID(name), out var v) ? v : 0f; }
    }

    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
    }

    public class Texture2D : Texture
    {
        private Color32[] _pixels;

        /// <summary>
        /// textureFormat and mipChain are ignored and not stored, while Unity's texture keeps its
        /// format and mip count.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            this.width = width;
            this.height = height;
        }

        public void SetPixels32(Color32[] colors) { _pixels = (Color32[])colors.Clone(); }

        /// <summary>
        /// This only computes the rectangles. No pixels are copied into this texture,
        /// makeNoLongerReadable is ignored, and textures that overflow maximumAtlasSize are not
        /// scaled down to fit as Unity does.
        /// </summary>
        public Rect[] PackTextures(Texture2D[] textures, int padding, int maximumAtlasSize, bool makeNoLongerReadable)
        {
            var at = new Vector2[textures.Length];
            int x = 0, y = 0, row = 0, w = 0;
            for (int i = 0; i < textures.Length; i++)
            {
                var t = textures[i];
                if (x > 0 && x + t.width > maximumAtlasSize) { x = 0; y += row + padding; row = 0; }
                at[i] = new Vector2(x, y);
                x += t.width + padding;
                w = Math.Max(w, x - padding);
                row = Math.Max(row, t.height);
            }
            int size = 1;
            while (size < Math.Max(w, y + row)) size <<= 1;
            width = height = Math.Min(size, maximumAtlasSize);
            float scale = 1f / size;
            return textures.Select((t, i) => new Rect(at[i].x * scale, at[i].y * scale, t.width * scale, t.height * scale)).ToArray();
        }
    }

    public class Cubemap : Texture { }

    public class Sprite : Object { }

    public class Mesh : Object
    {
        private Vector3[] _vertices = new Vector3[0], _normals = new Vector3[0];
        private int[] _triangles = new int[0];
        private Color32[] _colors32 = new Color32[0];
        private readonly List<Vector4>[] _uvs = new List<Vector4>[8];

        public bool isReadable { get; private set; } = true;
        public Bounds bounds { get; set; }
        public int vertexCount { get { return _vertices.Length; } }
        public Vector3[] vertices { get { return (Vector3[])_vertices.Clone(); } set { SetVertices(value.ToList()); } }
        public Vector3[] normals { get { return (Vector3[])_normals.Clone(); } set { _normals = (Vector3[])value.Clone(); } }
        public int[] triangles { get { return (int[])_triangles.Clone(); } set { _triangles = (int[])value.Clone(); } }
        public Color32[] colors32 { get { return (Color32[])_colors32.Clone(); } set { _colors32 = (Color32[])value.Clone(); } }

        public void SetVertices(List<Vector3> inVertices)
        {
            _vertices = inVertices.ToArray();
            if (_vertices.Length == 0) { bounds = new Bounds(); return; }
            var b = new Bounds(_vertices[0], Vector3.zero);
            foreach (var v in _vertices) b.Encapsulate(v);
            bounds = b;
        }
        /// <summary>
        /// The submesh index is ignored, so each call replaces the one triangle list. Unity keeps a
        /// separate index list per submesh.
        /// </summary>
        public void SetTriangles(List<int> triangles, int submesh) { _triangles = triangles.ToArray(); }
        public void SetUVs(int channel, List<Vector4> uvs) { _uvs[channel] = new List<Vector4>(uvs); }
        public void GetUVs(int channel, List<Vector4> uvs) { uvs.Clear(); if (_uvs[channel] != null) uvs.AddRange(_uvs[channel]); }
        /// <summary>
        /// This only clears isReadable, and the vertex and index arrays stay readable. Unity frees
        /// the CPU copy and reports an error when a non-readable mesh's arrays are read.
        /// </summary>
        public void UploadMeshData(bool markNoLongerReadable) { if (markNoLongerReadable) isReadable = false; }
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
    }

    public class Camera : Behaviour
    {
        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;

        public static Camera main { get { return Engine.Live.OfType<Camera>().FirstOrDefault(c => !c.Destroyed && c.isActiveAndEnabled && c.CompareTag("MainCamera")); } }
    }

    public class Projector : Behaviour
    {
        public Material material { get; set; }
    }

    public class ReflectionProbe : Behaviour
    {
        public Texture customBakedTexture { get; set; }
        public Texture bakedTexture { get; set; }
    }

    public class LightProbes : Object { }

    public static class LightmapSettings
    {
        private static LightProbes _lightProbes;
        static LightmapSettings() { Host.ResetHooks += () => _lightProbes = null; }
        public static LightProbes lightProbes { get { return _lightProbes; } set { _lightProbes = value; } }
    }

    public static class RenderSettings
    {
        private static bool _fog;
        private static Material _skybox;
        static RenderSettings() { Host.ResetHooks += () => { _fog = false; _skybox = null; }; }
        public static bool fog { get { return _fog; } set { _fog = value; } }
        public static Material skybox { get { return _skybox; } set { _skybox = value; } }
    }

    public static class StaticBatchingUtility
    {
        /// <summary>
        /// Empty here: nothing is combined, unlike Unity, which merges child meshes into static
        /// batches.
        /// </summary>
        public static void Combine(GameObject staticBatchRoot) { }
    }

    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;
        /// <summary>
        /// The drawing calls have empty bodies and draw nothing, and only the color is kept.
        /// </summary>
        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawWireCube(Vector3 center, Vector3 size) { }
    }

    public class TextMesh : Component
    {
        public string text { get; set; } = "";
    }

    public sealed class ComputeBuffer
    {
        private readonly Array _data;
        /// <summary>
        /// Elements are kept as boxed objects in managed memory and stride is ignored. Unity
        /// allocates count times stride bytes on the GPU.
        /// </summary>
        public ComputeBuffer(int count, int stride) { _data = new object[count]; }
        public void SetData(Array data) { Array.Copy(data, _data, Math.Min(data.Length, _data.Length)); }
        public void GetData(Array data) { for (int i = 0; i < Math.Min(data.Length, _data.Length); i++) if (_data.GetValue(i) != null) data.SetValue(_data.GetValue(i), i); }
        public void Release() { }
    }

    public class ComputeShader : Object
    {
        private readonly List<string> _kernels = new List<string>();
        /// <summary>
        /// Any name gets an index in first-use order. Unity looks the kernel up in the compiled
        /// shader and reports an error for a name it lacks.
        /// </summary>
        public int FindKernel(string name) { if (!_kernels.Contains(name)) _kernels.Add(name); return _kernels.IndexOf(name); }
        public void SetFloats(string name, params float[] values) { }
        public void SetBuffer(int kernelIndex, string name, ComputeBuffer buffer) { }
        /// <summary>
        /// Empty here: no kernel runs, so buffers hold only what SetData wrote.
        /// </summary>
        public void Dispatch(int kernelIndex, int threadGroupsX, int threadGroupsY, int threadGroupsZ) { }
    }
}
