// Stand-in for UnityEngine's AnimationClip, AnimationEvent and the legacy Animation component: clips keep their curves and events and SampleAnimation applies the curves; the legacy component keeps its states as data.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class AnimationEvent
    {
        public float time { get; set; }
        public string functionName { get; set; } = "";
        public string stringParameter { get; set; } = "";
        public float floatParameter { get; set; }
        public int intParameter { get; set; }
        public Object objectReferenceParameter { get; set; }
        public SendMessageOptions messageOptions { get; set; }
        public AnimatorClipInfo animatorClipInfo { get; set; }
    }

    public class AnimationClip : Object
    {
        private sealed class Binding
        {
            public string Path, Property;
            public Type Type;
            public AnimationCurve Curve;
        }

        private readonly List<Binding> _curves = new List<Binding>();
        private List<AnimationEvent> _events = new List<AnimationEvent>();

        public float length { get { return _curves.Select(b => b.Curve.length == 0 ? 0f : b.Curve.keys[b.Curve.length - 1].time).DefaultIfEmpty(0f).Max(); } }
        public AnimationEvent[] events { get { return _events.ToArray(); } set { _events = value.OrderBy(e => e.time).ToList(); } }

        public void AddEvent(AnimationEvent evt) { _events.Add(evt); _events = _events.OrderBy(e => e.time).ToList(); }

        public void SetCurve(string relativePath, Type type, string propertyName, AnimationCurve curve)
        {
            _curves.RemoveAll(b => b.Path == relativePath && b.Type == type && b.Property == propertyName);
            if (curve != null) _curves.Add(new Binding { Path = relativePath, Type = type, Property = propertyName, Curve = curve });
        }

        public void SampleAnimation(GameObject go, float time)
        {
            foreach (var group in _curves.GroupBy(b => new { b.Path, b.Type }))
            {
                var t = string.IsNullOrEmpty(group.Key.Path) ? go.transform : go.transform.Find(group.Key.Path);
                if (t == null) continue;
                if (group.Key.Type == typeof(Transform))
                {
                    Vector3 pos = t.localPosition, scl = t.localScale;
                    var rot = t.localRotation;
                    float[] p = { pos.x, pos.y, pos.z }, r = { rot.x, rot.y, rot.z, rot.w }, s = { scl.x, scl.y, scl.z };
                    foreach (var b in group)
                    {
                        var name = Plain(b.Property);
                        var target = name.StartsWith("localPosition.") ? p : name.StartsWith("localRotation.") ? r : name.StartsWith("localScale.") ? s : null;
                        int axis = "xyzw".IndexOf(name[name.Length - 1]);
                        if (target != null && axis >= 0 && axis < target.Length) target[axis] = b.Curve.Evaluate(time);
                    }
                    var n = (float)Math.Sqrt(r.Sum(c => c * c));
                    t.localPosition = new Vector3(p[0], p[1], p[2]);
                    t.localRotation = n > 0f ? new Quaternion(r[0] / n, r[1] / n, r[2] / n, r[3] / n) : Quaternion.identity;
                    t.localScale = new Vector3(s[0], s[1], s[2]);
                    continue;
                }
                var component = t.GetComponent(group.Key.Type);
                if (component == null) continue;
                foreach (var b in group)
                {
                    const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
                    var value = b.Curve.Evaluate(time);
                    var field = component.GetType().GetField(b.Property, flags) ?? component.GetType().GetField(Plain(b.Property), flags);
                    var property = component.GetType().GetProperty(Plain(b.Property), flags);
                    if (field != null && field.FieldType == typeof(float)) field.SetValue(component, value);
                    else if (property != null && property.PropertyType == typeof(float) && property.CanWrite) property.SetValue(component, value, null);
                }
            }
        }

        /// <summary>The root's position at a time from the clip's curves on its own transform (root motion); zero without them.</summary>
        internal Vector3 RootPosition(float time)
        {
            var p = new float[3];
            foreach (var b in _curves.Where(b => string.IsNullOrEmpty(b.Path) && b.Type == typeof(Transform) && Plain(b.Property).StartsWith("localPosition.")))
                p["xyz".IndexOf(b.Property[b.Property.Length - 1])] = b.Curve.Evaluate(time);
            return new Vector3(p[0], p[1], p[2]);
        }

        private static string Plain(string property)
        {
            return property.StartsWith("m_") && property.Length > 2 ? char.ToLowerInvariant(property[2]) + property.Substring(3) : property;
        }
    }

    [Serializable]
    public class AnimationState
    {
        internal AnimationState(AnimationClip clip, string name) { this.clip = clip; this.name = name; }

        public AnimationClip clip { get; }
        public string name { get; }
        public bool enabled { get; set; }
        public float weight { get; set; }
        public float time { get; set; }
        public float length { get { return clip != null ? clip.length : 0f; } }
        public float normalizedTime { get { return length > 0f ? time / length : 0f; } set { time = value * length; } }

        public static implicit operator bool(AnimationState state) { return state != null; }
    }

    public class Animation : Behaviour, IEnumerable
    {
        private List<AnimationState> _states = new List<AnimationState>();

        public AnimationState this[string name] { get { return _states.FirstOrDefault(s => s.name == name); } }

        /// <summary>
        /// This only marks states. Unlike Unity's legacy Animation, nothing advances an enabled
        /// state's time or samples its clip, and every other state is disabled, not just those on
        /// the same layer.
        /// </summary>
        public bool Play(string animation)
        {
            var state = this[animation];
            if (state == null)
            {
                Debug.LogWarning("The animation state " + animation + " could not be played because it couldn't be found!");
                return false;
            }
            foreach (var s in _states.Where(s => s != state)) s.enabled = false;
            state.enabled = true;
            state.weight = 1f;
            return true;
        }

        public void Stop(string name)
        {
            var state = this[name];
            if (state == null) return;
            state.enabled = false;
            state.time = 0f;
        }

        public void AddClip(AnimationClip clip, string newName)
        {
            _states.RemoveAll(s => s.name == newName);
            _states.Add(new AnimationState(clip, newName));
        }

        public void RemoveClip(AnimationClip clip) { _states.RemoveAll(s => s.clip == clip); }
        public IEnumerator GetEnumerator() { return _states.ToList().GetEnumerator(); }
    }
}
