// Stand-in for UnityEngine.Object and ScriptableObject: names, ids, the destroyed-equals-null rule, Destroy, DontDestroyOnLoad, Find and Instantiate.
using System;
using System.Collections.Generic;
using System.Linq;
using Stubs;

namespace UnityEngine
{
    /// <summary>
    /// Only None and DontSave exist here. DontSave keeps Unity's value 52, which Unity builds from
    /// DontSaveInEditor, DontSaveInBuild and DontUnloadUnusedAsset (4 + 16 + 32).
    /// </summary>
    [Flags]
    public enum HideFlags { None = 0, DontSave = 52 }

    public partial class Object
    {
        private static int _nextId;
        [NonSerialized] private int _id = ++_nextId;
        private string _name = "";
        [NonSerialized] internal bool Destroyed;

        public virtual string name { get { return _name; } set { _name = value; } }
        public HideFlags hideFlags { get; set; }

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || a.Destroyed, bNull = b is null || b.Destroyed;
            if (aNull || bNull) return aNull && bNull;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public static implicit operator bool(Object o) { return !(o is null) && !o.Destroyed; }
        public override bool Equals(object other) { return other is Object o ? this == o : other == null && Destroyed; }
        public override int GetHashCode() { return _id; }
        public override string ToString() { return Destroyed ? "null" : name + " (" + GetType().FullName + ")"; }

        public static void Destroy(Object obj, float t = 0f) { Engine.Destroy(obj, t); }
        public static void DontDestroyOnLoad(Object target) { Engine.DontDestroyOnLoad(target); }

        public static T FindObjectOfType<T>() where T : Object { return (T)FindObjectOfType(typeof(T)); }
        public static Object FindObjectOfType(Type type) { return Engine.FindObjects(type).FirstOrDefault(); }
        public static T[] FindObjectsOfType<T>() where T : Object { return Engine.FindObjects(typeof(T)).Cast<T>().ToArray(); }

        public static T Instantiate<T>(T original) where T : Object { return (T)Cloner.Instantiate(original, null, false, null, null); }
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays = false) where T : Object { return (T)Cloner.Instantiate(original, parent, worldPositionStays, null, null); }
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object { return (T)Cloner.Instantiate(original, null, true, position, rotation); }

        internal virtual Object CloneObject() { var c = (Object)MemberwiseClone(); c._id = ++_nextId; return c; }
    }

    public partial class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject { return (T)CreateInstance(typeof(T)); }
        public static ScriptableObject CreateInstance(Type type)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            Stubs.Serialization.FillDefaults(so);
            Engine.WakeScriptable(so);
            return so;
        }
    }
}
