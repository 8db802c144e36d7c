// Stand-in for the engine's object lifecycle: Awake, OnEnable, Start, Update, LateUpdate, OnDisable and OnDestroy, called by name as Unity does.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Object = UnityEngine.Object;
using UnityEngine.SceneManagement;

namespace Stubs
{
    internal static class Engine
    {
        internal static readonly List<GameObject> All = new List<GameObject>();
        internal static readonly List<Behaviour> Live = new List<Behaviour>();
        private static readonly List<Behaviour> PendingStart = new List<Behaviour>();
        private static readonly List<Component> Deferred = new List<Component>();
        private static readonly List<KeyValuePair<Object, float>> PendingDestroy = new List<KeyValuePair<Object, float>>();
        private static readonly List<ScriptableObject> Scriptables = new List<ScriptableObject>();
        private static int _deferDepth;
        internal static SceneData TargetScene;

        internal static void Reset()
        {
            foreach (var go in All.Where(g => g.transform.parent == null).ToList()) DestroyNow(go);
            foreach (var so in Scriptables.ToList()) DestroyNow(so);
            All.Clear(); Live.Clear(); PendingStart.Clear(); Deferred.Clear(); PendingDestroy.Clear(); Scriptables.Clear();
            _deferDepth = 0;
            TargetScene = null;
            Coroutines.Running.Clear();
        }

        internal static void Register(GameObject go, Transform t)
        {
            t.Owner = go;
            go.Components.Add(t);
            go.Scene = TargetScene ?? SceneData.ActiveOrDefault();
            All.Add(go);
        }

        internal static IEnumerable<GameObject> LiveObjects() { return All.Where(g => !g.Destroyed && g.Scene != null && !g.Scene.IsAsset && g.Scene.IsLoaded).ToList(); }

        internal static IEnumerable<Object> FindObjects(Type type)
        {
            if (type == typeof(GameObject)) return LiveObjects().Where(g => g.activeInHierarchy).Cast<Object>();
            if (typeof(ScriptableObject).IsAssignableFrom(type)) return Scriptables.Where(s => !s.Destroyed && type.IsInstanceOfType(s)).Cast<Object>().ToList();
            return LiveObjects().Where(g => g.activeInHierarchy).SelectMany(g => g.Components).Where(c => type.IsInstanceOfType(c) && (!(c is Behaviour b) || b.enabled)).Cast<Object>().ToList();
        }

        internal static Component AddComponent(GameObject go, Type type)
        {
            if (go.Destroyed) throw new MissingReferenceException("The object of type 'GameObject' has been destroyed but you are still trying to access it.");
            if (type.IsAbstract || !typeof(Component).IsAssignableFrom(type)) throw new ArgumentException("AddComponent asking for invalid type " + type);
            if (type.IsDefined(typeof(DisallowMultipleComponent), true) && go.GetComponent(type) != null) return null;
            foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var t in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
                    if (t != null && !t.IsAbstract && go.GetComponent(t) == null) AddComponent(go, t);
            var c = (Component)Activator.CreateInstance(type, true);
            c.Owner = go;
            go.Components.Add(c);
            Serialization.FillDefaults(c);
            Added(c);
            return c;
        }

        internal static void Added(Component c)
        {
            if (_deferDepth > 0) Deferred.Add(c);
            else if (c.gameObject.activeInHierarchy) Activate(c);
        }

        internal static void BeginDefer() { _deferDepth++; }
        internal static void EndDefer()
        {
            if (--_deferDepth > 0) return;
            var list = Deferred.ToList();
            Deferred.Clear();
            foreach (var c in list)
                if (!c.Destroyed && c.gameObject.activeInHierarchy) Activate(c);
        }

        internal static void WakeScriptable(ScriptableObject so)
        {
            Scriptables.Add(so);
            Messages.Call(so, "Awake");
            Messages.Call(so, "OnEnable");
        }

        private static void Activate(Component c)
        {
            if (!(c is Behaviour b)) return;
            if (!b.Awoken)
            {
                b.Awoken = true;
                Live.Add(b);
                Messages.Call(b, "Awake");
            }
            if (b.Destroyed || !b.gameObject.activeInHierarchy) return;
            if (b.enabled && !b.EnabledCalled) Enable(b);
        }

        private static void Enable(Behaviour b)
        {
            b.EnabledCalled = true;
            Messages.Call(b, "OnEnable");
            if (!b.Started && b is MonoBehaviour) PendingStart.Add(b);
        }

        private static void Disable(Behaviour b)
        {
            b.EnabledCalled = false;
            Messages.Call(b, "OnDisable");
        }

        private static void Deactivate(Component c)
        {
            if (!(c is Behaviour b)) return;
            if (b.EnabledCalled) Disable(b);
            if (b is MonoBehaviour mb) Coroutines.StopAll(mb);
        }

        internal static void EnabledChanged(Behaviour b)
        {
            if (!b.Awoken || b.Destroyed || !b.gameObject.activeInHierarchy) return;
            if (b.enabled && !b.EnabledCalled) Enable(b);
            else if (!b.enabled && b.EnabledCalled) Disable(b);
        }

        private static List<GameObject> LiveIn(GameObject root) { return root.Descendants(true).Where(g => g.activeInHierarchy).ToList(); }

        private static void ApplyLiveness(List<GameObject> before, GameObject root)
        {
            var after = LiveIn(root);
            foreach (var g in before.Where(g => !after.Contains(g)))
                foreach (var c in g.Components.ToList()) Deactivate(c);
            foreach (var g in after.Where(g => !before.Contains(g)))
                foreach (var c in g.Components.ToList())
                {
                    if (_deferDepth > 0) Deferred.Add(c);
                    else if (!c.Destroyed && c.gameObject.activeInHierarchy) Activate(c);
                }
        }

        internal static void SetActive(GameObject go, bool value)
        {
            if (go.ActiveSelf == value) return;
            var before = LiveIn(go);
            go.ActiveSelf = value;
            ApplyLiveness(before, go);
        }

        internal static void Reparent(Transform t, Transform parent)
        {
            var before = LiveIn(t.gameObject);
            t.Parent?.Children.Remove(t);
            t.Parent = parent;
            if (parent != null)
            {
                parent.Children.Add(t);
                foreach (var g in t.gameObject.Descendants(true)) g.Scene = parent.gameObject.Scene;
            }
            ApplyLiveness(before, t.gameObject);
        }

        internal static void DontDestroyOnLoad(Object target)
        {
            var go = target as GameObject ?? (target as Component)?.gameObject;
            if (go == null) return;
            if (go.transform.parent != null)
            {
                Debug.LogWarning("DontDestroyOnLoad only works for root GameObjects or components on root GameObjects.");
                return;
            }
            foreach (var g in go.Descendants(true)) g.Scene = SceneData.DontDestroy;
        }

        internal static void Destroy(Object obj, float delay)
        {
            if (obj == null) return;
            PendingDestroy.Add(new KeyValuePair<Object, float>(obj, Time.time + delay));
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj == null) return;
            switch (obj)
            {
                case GameObject go:
                    var wasLive = go.activeInHierarchy;
                    foreach (var c in go.Components.ToList())
                        if (!(c is Transform)) DestroyComponent(c, wasLive);
                    foreach (var child in go.transform.Children.ToList()) DestroyNow(child.gameObject);
                    go.transform.Parent?.Children.Remove(go.transform);
                    go.transform.Parent = null;
                    go.transform.Destroyed = true;
                    go.Destroyed = true;
                    All.Remove(go);
                    break;
                case Transform _:
                    Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
                    break;
                case Component c:
                    DestroyComponent(c, c.gameObject.activeInHierarchy);
                    break;
                case ScriptableObject so:
                    Messages.Call(so, "OnDisable");
                    Messages.Call(so, "OnDestroy");
                    Scriptables.Remove(so);
                    so.Destroyed = true;
                    break;
                default:
                    obj.Destroyed = true;
                    break;
            }
        }

        private static void DestroyComponent(Component c, bool live)
        {
            if (c.Destroyed) return;
            if (live) Deactivate(c);
            if (c is MonoBehaviour mb) Coroutines.StopAll(mb);
            if (c is Behaviour b && b.Awoken) Messages.Call(b, "OnDestroy");
            c.gameObject.Components.Remove(c);
            c.Destroyed = true;
            if (c is Behaviour bh) Live.Remove(bh);
        }

        internal static void RunStarts()
        {
            while (PendingStart.Count > 0)
            {
                var list = PendingStart.ToList();
                PendingStart.Clear();
                foreach (var b in list)
                {
                    if (b.Destroyed || b.Started || !b.isActiveAndEnabled) continue;
                    b.Started = true;
                    Messages.Call(b, "Start");
                }
            }
        }

        internal static void RunUpdate(string method)
        {
            foreach (var b in Live.ToList())
                if (b.Started && !b.Destroyed && b.isActiveAndEnabled) Messages.CallIfDeclared(b, method);
        }

        internal static void RunDestroys()
        {
            var due = PendingDestroy.Where(p => p.Value <= Time.time + 1e-6f).ToList();
            foreach (var p in due)
            {
                PendingDestroy.Remove(p);
                DestroyNow(p.Key);
            }
        }
    }

    internal static class Messages
    {
        private static readonly Dictionary<string, MethodInfo> Cache = new Dictionary<string, MethodInfo>();

        internal static MethodInfo Find(Type type, string name, int argc)
        {
            var key = type.AssemblyQualifiedName + ":" + name + ":" + argc;
            if (Cache.TryGetValue(key, out var found)) return found;
            for (var t = type; t != null && found == null; t = t.BaseType)
                found = t.GetMethods(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                    .FirstOrDefault(m => m.Name == name && m.GetParameters().Length == argc && !m.IsGenericMethodDefinition);
            Cache[key] = found;
            return found;
        }

        internal static void Call(Object target, string name) { Invoke(target, Find(target.GetType(), name, 0), null); }

        internal static void CallIfDeclared(Object target, string name)
        {
            var m = Find(target.GetType(), name, 0);
            if (m != null) Invoke(target, m, null);
        }

        private static void Invoke(Object target, MethodInfo m, object[] args)
        {
            if (m == null) return;
            object result;
            try { result = m.Invoke(target, args); }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException, target);
                return;
            }
            // Any message that returns an IEnumerator starts a coroutine here, Awake and OnEnable
            // included, while Unity does not let Awake or OnEnable act as coroutines.
            if (result is IEnumerator routine && target is MonoBehaviour mb) mb.StartCoroutine(routine);
        }

        internal static void Send(IEnumerable<GameObject> targets, string name, object value, SendMessageOptions options)
        {
            var received = false;
            foreach (var go in targets.ToList())
                foreach (var c in go.Components.OfType<MonoBehaviour>().ToList())
                {
                    var m1 = Find(c.GetType(), name, 1);
                    var m0 = Find(c.GetType(), name, 0);
                    var m = value != null ? m1 ?? m0 : m0 ?? m1;
                    if (m == null) continue;
                    received = true;
                    object[] args = null;
                    if (m.GetParameters().Length == 1)
                    {
                        var p = m.GetParameters()[0].ParameterType;
                        args = new[] { value ?? (p.IsValueType ? Activator.CreateInstance(p) : null) };
                    }
                    Invoke(c, m, args);
                }
            if (!received && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + name + " has no receiver!");
        }
    }
}
