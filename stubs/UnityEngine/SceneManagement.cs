// Stand-in for UnityEngine.SceneManagement: the build list, loading single and additive, unloading and the scene events. Scenes are built by code the host registers.
using System;
using System.Collections.Generic;
using System.Linq;
using Stubs;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene : IEquatable<Scene>
    {
        private readonly int _handle;
        internal Scene(int handle) { _handle = handle; }
        private SceneData Data { get { return SceneData.ByHandle(_handle); } }

        public int handle { get { return _handle; } }
        public string name { get { return Data?.Name; } }
        public int buildIndex { get { return Data?.BuildIndex ?? -1; } }
        public bool isLoaded { get { return Data != null && Data.IsLoaded; } }
        /// <summary>
        /// An unknown handle gives an empty array here, as does a scene that was unloaded; Unity
        /// throws an ArgumentException for a scene that is not loaded.
        /// </summary>
        public GameObject[] GetRootGameObjects()
        {
            var data = Data;
            return data == null ? new GameObject[0] : Engine.All.Where(g => !g.Destroyed && g.Scene == data && g.transform.parent == null).ToArray();
        }

        public static bool operator ==(Scene a, Scene b) { return a._handle == b._handle; }
        public static bool operator !=(Scene a, Scene b) { return a._handle != b._handle; }
        public bool Equals(Scene other) { return _handle == other._handle; }
        public override bool Equals(object obj) { return obj is Scene s && Equals(s); }
        public override int GetHashCode() { return _handle; }
    }

    public static class SceneManager
    {
        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;
        public static event UnityAction<Scene> sceneUnloaded;
        public static event UnityAction<Scene, Scene> activeSceneChanged;


        public static Scene GetActiveScene() { return new Scene(SceneData.ActiveOrDefault().Handle); }
        public static Scene GetSceneByName(string name) { return new Scene(SceneData.Loaded.FirstOrDefault(s => s.Name == name)?.Handle ?? 0); }

        public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode = LoadSceneMode.Single) { LoadSceneAsync(sceneBuildIndex, mode); }
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode = LoadSceneMode.Single)
        {
            return LoadSceneAsync(sceneBuildIndex >= 0 && sceneBuildIndex < SceneData.Build.Count ? SceneData.Build[sceneBuildIndex] : "#" + sceneBuildIndex, mode);
        }
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
        {
            var op = new AsyncOperation();
            HostLoop.Queue(() => Load(sceneName, mode, op));
            return op;
        }

        public static AsyncOperation UnloadSceneAsync(string sceneName) { return UnloadSceneAsync(GetSceneByName(sceneName)); }
        public static AsyncOperation UnloadSceneAsync(Scene scene)
        {
            var data = SceneData.ByHandle(scene.handle);
            if (data == null || !data.IsLoaded || SceneData.Loaded.Count < 2) return null;
            var op = new AsyncOperation();
            HostLoop.Queue(() => { Unload(data); op.Complete(); });
            return op;
        }

        private static void Load(string name, LoadSceneMode mode, AsyncOperation op)
        {
            var index = SceneData.Build.IndexOf(name);
            if (index < 0)
            {
                Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.");
                op.Complete();
                return;
            }
            var oldActive = SceneData.Active;
            if (mode == LoadSceneMode.Single)
                foreach (var s in SceneData.Loaded.ToList()) Unload(s, false);
            var data = new SceneData(name, index);
            SceneData.Loaded.Add(data);
            if (mode == LoadSceneMode.Single || SceneData.Active == null) SceneData.Active = data;

            SceneData.Builders.TryGetValue(name, out var builder);
            var previous = Engine.TargetScene;
            Engine.BeginDefer();
            Engine.TargetScene = data;
            try { builder?.Invoke(); }
            catch (Exception e) { Debug.LogException(e); }
            finally
            {
                Engine.TargetScene = previous;
                Engine.EndDefer();
            }
            var scene = new Scene(data.Handle);
            if (SceneData.Active == data) activeSceneChanged?.Invoke(new Scene(oldActive?.Handle ?? 0), scene);
            sceneLoaded?.Invoke(scene, mode);
            op.Complete();
        }

        private static void Unload(SceneData data, bool changeActive = true)
        {
            foreach (var go in Engine.All.Where(g => g.Scene == data && g.transform.parent == null).ToList()) Engine.DestroyNow(go);
            data.IsLoaded = false;
            SceneData.Loaded.Remove(data);
            sceneUnloaded?.Invoke(new Scene(data.Handle));
            if (changeActive && SceneData.Active == data)
            {
                SceneData.Active = SceneData.Loaded.FirstOrDefault();
                if (SceneData.Active != null) activeSceneChanged?.Invoke(new Scene(data.Handle), new Scene(SceneData.Active.Handle));
            }
        }

        internal static void ClearEvents() { sceneLoaded = null; sceneUnloaded = null; activeSceneChanged = null; }
    }
}

namespace Stubs
{
    using UnityEngine;

    /// <summary>A loaded scene, the scene of objects kept across loads, or the place of prefab assets.</summary>
    internal sealed class SceneData
    {
        internal static readonly List<string> Build = new List<string>();
        internal static readonly Dictionary<string, Action> Builders = new Dictionary<string, Action>();
        internal static readonly List<SceneData> Loaded = new List<SceneData>();
        private static readonly Dictionary<int, SceneData> Handles = new Dictionary<int, SceneData>();
        private static int _nextHandle;
        internal static SceneData Active;
        internal static SceneData DontDestroy = new SceneData("DontDestroyOnLoad", -1);
        internal static readonly SceneData Asset = new SceneData(null, -1) { IsAsset = true, IsLoaded = false };

        internal readonly int Handle;
        internal readonly string Name;
        internal readonly int BuildIndex;
        internal bool IsLoaded = true;
        internal bool IsAsset;

        internal SceneData(string name, int buildIndex)
        {
            Handle = ++_nextHandle;
            Name = name;
            BuildIndex = buildIndex;
            Handles[Handle] = this;
        }

        internal static SceneData ByHandle(int handle) { return Handles.TryGetValue(handle, out var s) && (s.IsLoaded || !s.IsAsset) ? s : null; }

        internal static SceneData ActiveOrDefault()
        {
            if (Active == null)
            {
                Active = new SceneData("Untitled", -1);
                Loaded.Add(Active);
            }
            return Active;
        }

        internal static void Reset()
        {
            Loaded.Clear();
            Active = null;
            DontDestroy = new SceneData("DontDestroyOnLoad", -1);
        }
    }
}
