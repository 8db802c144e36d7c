// Stand-in for UnityEngine's AssetBundle and WWW: a bundle hands out copies of what the host registered for its path; an unregistered path fails as Unity reports it; async requests complete in the host loop.
using System;
using System.Collections.Generic;
using System.Linq;
using Stubs;
using UnityEngine;
using Object = UnityEngine.Object;


namespace UnityEngine
{
    public class AssetBundle : Object
    {
        private string _path;
        private readonly List<Object> _loaded = new List<Object>();

        internal static AssetBundle Open(string path)
        {
            if (!AssetHost.Bundles.ContainsKey(path))
            {
                Debug.LogError("Unable to open archive file: " + path);
                return null;
            }
            if (AssetHost.Open.Contains(path))
            {
                Debug.LogError("The AssetBundle '" + path + "' can't be loaded because another AssetBundle with the same files is already loaded.");
                return null;
            }
            AssetHost.Open.Add(path);
            return new AssetBundle { _path = path, name = path };
        }

        public static AssetBundle LoadFromFile(string path) { return Open(path); }
        public static AssetBundleCreateRequest LoadFromFileAsync(string path)
        {
            var request = new AssetBundleCreateRequest();
            HostLoop.Queue(() => { request.assetBundle = Open(path); request.Complete(); });
            return request;
        }

        private IDictionary<string, Object> Assets { get { return AssetHost.Bundles[_path]; } }

        public string[] GetAllAssetNames() { return Assets.Keys.ToArray(); }

        public T[] LoadAllAssets<T>() where T : Object
        {
            return Assets.Values.Select(a => a is T ? a : a is GameObject go && typeof(Component).IsAssignableFrom(typeof(T)) ? go.GetComponent(typeof(T)) : null)
                .Where(a => a != null).Select(a => (T)Copy(a)).ToArray();
        }

        public AssetBundleRequest LoadAssetAsync<T>(string name) where T : Object
        {
            var request = new AssetBundleRequest();
            HostLoop.Queue(() => { request.asset = Assets.TryGetValue(name, out var a) && a is T ? Copy(a) : null; request.Complete(); });
            return request;
        }

        public void Unload(bool unloadAllLoadedObjects)
        {
            AssetHost.Open.Remove(_path);
            if (unloadAllLoadedObjects) foreach (var o in _loaded) Engine.DestroyNow(o is Component c ? c.gameObject : o);
            _loaded.Clear();
            Destroyed = true;
        }

        /// <summary>
        /// Each load returns a fresh copy: game objects are instantiated under a holder and then
        /// detached. Unity instead hands back the bundle's asset object itself.
        /// </summary>
        private Object Copy(Object asset)
        {
            Object copy;
            if (asset is GameObject || asset is Component)
            {
                Object made = null;
                var holder = Host.Prefab("AssetBundle", h => made = Instantiate(asset, h.transform));
                var go = made as GameObject ?? ((Component)made).gameObject;
                go.transform.SetParent(null, false);
                go.name = (asset as GameObject ?? ((Component)asset).gameObject).name;
                Engine.DestroyNow(holder);
                copy = made;
            }
            else
            {
                copy = asset.CloneObject();
                copy.name = asset.name;
            }
            _loaded.Add(copy);
            return copy;
        }
    }

    public class AssetBundleCreateRequest : AsyncOperation
    {
        public AssetBundle assetBundle { get; internal set; }
    }

    public class AssetBundleRequest : AsyncOperation
    {
        public Object asset { get; internal set; }
    }

    public class WWW : IDisposable
    {
        private readonly string _url;
        private bool _done, _opened;
        private AssetBundle _bundle;

        /// <summary>
        /// Nothing is downloaded: the request completes on the host loop, and the URL is only
        /// matched against bundles registered with AssetHost.
        /// </summary>
        public WWW(string url)
        {
            _url = url;
            HostLoop.Queue(() => _done = true);
        }

        public bool isDone { get { return _done; } }
        public string error { get { return _done && !AssetHost.Bundles.ContainsKey(_url) ? "Couldn't open file " + _url : null; } }

        public AssetBundle assetBundle
        {
            get
            {
                if (!_done || error != null) return null;
                if (!_opened) { _opened = true; _bundle = AssetBundle.Open(_url); }
                return _bundle;
            }
        }

        public void Dispose() { }
    }
}

namespace Stubs
{
    /// <summary>The asset bundle files the host provides, by path or URL.</summary>
    public static class AssetHost
    {
        internal static readonly Dictionary<string, IDictionary<string, Object>> Bundles = new Dictionary<string, IDictionary<string, Object>>();
        internal static readonly HashSet<string> Open = new HashSet<string>();

        static AssetHost() { Host.ResetHooks += () => { Bundles.Clear(); Open.Clear(); }; }

        /// <summary>Registers a bundle file: its asset names and the objects (prefabs from Host.Prefab, meshes, textures...) each load copies.</summary>
        public static void RegisterBundle(string path, IDictionary<string, Object> assets) { Bundles[path] = new Dictionary<string, Object>(assets); }
    }
}
