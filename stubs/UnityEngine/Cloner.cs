// Stand-in for Unity's serialization as Instantiate and AddComponent use it: serialized fields copied, references into the clone pointed at the clone, the serialization callbacks called on the source and the clone.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Stubs
{
    internal static class Serialization
    {
        private static readonly Assembly StubAssembly = typeof(Serialization).Assembly;
        private static readonly Dictionary<Type, FieldInfo[]> FieldCache = new Dictionary<Type, FieldInfo[]>();

        private static bool IsStub(Type t) { return t.Assembly == StubAssembly; }

        internal static bool IsSerializableType(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsArray) return t.GetArrayRank() == 1 && IsElement(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return IsElement(t.GetGenericArguments()[0]);
            if (t.IsAbstract || t.IsInterface || typeof(Delegate).IsAssignableFrom(t)) return false;
            if (t.Namespace != null && t.Namespace.StartsWith("System")) return false;
            return t.IsSerializable;
        }

        private static bool IsElement(Type e) { return IsSerializableType(e) && !e.IsArray && !(e.IsGenericType && e.GetGenericTypeDefinition() == typeof(List<>)); }

        /// <summary>The fields Unity would serialize on this type; a stand-in's own types keep all their fields but the NonSerialized ones.</summary>
        internal static FieldInfo[] Fields(Type type)
        {
            if (FieldCache.TryGetValue(type, out var cached)) return cached;
            var list = new List<FieldInfo>();
            for (var t = type; t != null && t != typeof(object); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    if (f.IsNotSerialized || f.IsLiteral) continue;
                    if (IsStub(t)) { list.Add(f); continue; }
                    if (f.IsInitOnly || !(f.IsPublic || f.IsDefined(typeof(SerializeField), true))) continue;
                    if (IsSerializableType(f.FieldType)) list.Add(f);
                }
            return FieldCache[type] = list.ToArray();
        }

        /// <summary>Gives null serialized strings, lists, arrays and serializable classes the empty values Unity gives them.</summary>
        internal static void FillDefaults(object obj, int depth = 0)
        {
            // Nested classes past depth 7 stay null here, while Unity fills them down to its
            // serialization depth limit of 10.
            if (depth > 7 || IsStub(obj.GetType())) return;
            foreach (var f in Fields(obj.GetType()))
            {
                if (IsStub(f.DeclaringType) || f.GetValue(obj) != null) continue;
                var t = f.FieldType;
                if (t == typeof(string)) f.SetValue(obj, "");
                else if (t.IsArray) f.SetValue(obj, Array.CreateInstance(t.GetElementType(), 0));
                else if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) f.SetValue(obj, Activator.CreateInstance(t));
                else if (t.IsClass && !typeof(Object).IsAssignableFrom(t))
                {
                    var v = New(t);
                    FillDefaults(v, depth + 1);
                    f.SetValue(obj, v);
                }
            }
        }

        internal static object New(Type t)
        {
            return t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                ? Activator.CreateInstance(t, true)
                : FormatterServices.GetUninitializedObject(t);
        }

        internal static void CopyFields(object src, object dst, IDictionary<object, object> map, int depth = 0)
        {
            foreach (var f in Fields(src.GetType()))
            {
                var value = f.GetValue(src);
                if (!Copyable(value)) continue;
                f.SetValue(dst, Convert(value, map, depth));
            }
        }

        private static bool Copyable(object value)
        {
            if (value == null) return true;
            var t = value.GetType();
            return IsSerializableType(t) || t.IsValueType;
        }

        internal static object Convert(object value, IDictionary<object, object> map, int depth)
        {
            switch (value)
            {
                case null: return null;
                case Object o: return map.TryGetValue(o, out var mapped) ? mapped : o;
                case string _: return value;
                case Array a:
                    var arr = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                    for (int i = 0; i < a.Length; i++) arr.SetValue(Convert(a.GetValue(i), map, depth), i);
                    return arr;
                case IList l when value.GetType().IsGenericType && value.GetType().GetGenericTypeDefinition() == typeof(List<>):
                    var list = (IList)Activator.CreateInstance(value.GetType());
                    foreach (var item in l) list.Add(Convert(item, map, depth));
                    return list;
            }
            var t = value.GetType();
            if (t.IsPrimitive || t.IsEnum || depth > 10) return value;
            if (t.IsValueType && !HasReferences(t)) return value;
            var copy = New(t);
            CopyFields(value, copy, map, depth + 1);
            return copy;
        }

        private static readonly Dictionary<Type, bool> RefCache = new Dictionary<Type, bool>();
        private static bool HasReferences(Type t)
        {
            if (RefCache.TryGetValue(t, out var r)) return r;
            RefCache[t] = false;
            r = t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .Any(f => !f.FieldType.IsPrimitive && !f.FieldType.IsEnum && (!f.FieldType.IsValueType || HasReferences(f.FieldType)));
            return RefCache[t] = r;
        }
    }

    internal sealed class IdentityComparer : IEqualityComparer<object>
    {
        public new bool Equals(object a, object b) { return ReferenceEquals(a, b); }
        public int GetHashCode(object o) { return RuntimeHelpers.GetHashCode(o); }
    }

    internal static class Cloner
    {
        internal static Object Instantiate(Object original, Transform parent, bool worldPositionStays, Vector3? position, Quaternion? rotation)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            var map = new Dictionary<object, object>(new IdentityComparer());
            if (original is ScriptableObject so)
            {
                var clone = (ScriptableObject)Serialization.New(so.GetType());
                map[so] = clone;
                Serialization.CopyFields(so, clone, map);
                clone.name = so.name + "(Clone)";
                Engine.WakeScriptable(clone);
                return clone;
            }
            var source = original as GameObject ?? (original as Component)?.gameObject;
            if (source == null)
            {
                var copy = original.CloneObject();
                copy.name = original.name + "(Clone)";
                return copy;
            }

            Engine.BeginDefer();
            var previous = Engine.TargetScene;
            Engine.TargetScene = parent != null ? parent.gameObject.Scene : SceneData.ActiveOrDefault();
            try
            {
                var root = CloneTree(source, map);
                foreach (var c in map.Keys.OfType<ISerializationCallbackReceiver>().ToList()) c.OnBeforeSerialize();
                foreach (var pair in map.ToList())
                    if (pair.Key is Component c) Serialization.CopyFields(c, pair.Value, map);
                foreach (var c in map.Values.OfType<ISerializationCallbackReceiver>().ToList()) c.OnAfterDeserialize();
                root.name = source.name + "(Clone)";
                if (parent != null)
                {
                    if (worldPositionStays) root.transform.SetPositionAndRotation(source.transform.position, source.transform.rotation);
                    root.transform.SetParent(parent, worldPositionStays);
                }
                if (position.HasValue) root.transform.position = position.Value;
                if (rotation.HasValue) root.transform.rotation = rotation.Value;
            }
            finally
            {
                Engine.TargetScene = previous;
                Engine.EndDefer();
            }
            return (Object)map[original];
        }

        private static GameObject CloneTree(GameObject src, IDictionary<object, object> map)
        {
            var go = src.transform is RectTransform ? new GameObject(src.name, typeof(RectTransform)) : new GameObject(src.name);
            go.ActiveSelf = src.ActiveSelf;
            go.layer = src.layer;
            go.tag = src.tag;
            go.isStatic = src.isStatic;
            go.hideFlags = src.hideFlags;
            map[src] = go;
            map[src.transform] = go.transform;
            foreach (var c in src.Components.Where(c => !(c is Transform)))
            {
                var clone = (Component)Serialization.New(c.GetType());
                clone.Owner = go;
                go.Components.Add(clone);
                map[c] = clone;
                Engine.Added(clone);
            }
            foreach (var child in src.transform.Children.ToList())
            {
                var childClone = CloneTree(child.gameObject, map);
                Engine.Reparent(childClone.transform, go.transform);
            }
            return go;
        }
    }
}
