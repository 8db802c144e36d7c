// Stand-in for UnityEngine's Animator: keeps parameters, the state last played per layer (its normalizedTime runs with time and speed; its clip info only once the animator has evaluated, in the animation step or Update) and the host's states, bool transitions, bones and in-transition flags; no controller asset runs. Each frame it steps like the engine: the root motion of the base layer's clip, the clips' animation events, OnStateUpdate, and the IK pass.
using System;
using System.Collections.Generic;
using System.Linq;
using Stubs;
using UnityEngine;

namespace UnityEngine
{
    /// <summary>
    /// Unlike Unity's enum, this one has no Trigger member, so SetTrigger and ResetTrigger store
    /// plain bools that no transition consumes.
    /// </summary>
    public enum AnimatorControllerParameterType { Float = 1, Int = 3, Bool = 4 }
    public enum AnimatorCullingMode { AlwaysAnimate = 0, CullUpdateTransforms = 1 }
    public enum HumanBodyBones { Hips = 0, Neck = 9, Head = 10, LeftEye = 21, RightEye = 22 }

    public struct AnimatorStateInfo
    {
        internal AnimatorStateInfo(int full, int shortName, float time, float length, bool loop)
        {
            fullPathHash = full;
            shortNameHash = shortName;
            normalizedTime = time;
            this.length = length;
            this.loop = loop;
        }

        public int fullPathHash { get; }
        public int shortNameHash { get; }
        public float normalizedTime { get; }
        public float length { get; }
        public bool loop { get; }
        public bool IsName(string name) { var h = Animator.StringToHash(name); return h == fullPathHash || h == shortNameHash; }
    }

    public struct AnimatorClipInfo
    {
        internal AnimatorClipInfo(AnimationClip clip, float weight) { this.clip = clip; this.weight = weight; }
        public AnimationClip clip { get; }
        public float weight { get; }
    }

    public class AnimatorControllerParameter
    {
        public string name { get; set; }
        public AnimatorControllerParameterType type { get; set; }
        public float defaultFloat { get; set; }
        public int defaultInt { get; set; }
        public bool defaultBool { get; set; }
    }

    public class RuntimeAnimatorController : Object
    {
        internal readonly List<string> Layers = new List<string>();
        internal readonly List<AnimatorState> States = new List<AnimatorState>();
        internal readonly List<AnimatorControllerParameter> Parameters = new List<AnimatorControllerParameter>();
    }

    internal sealed class AnimatorState
    {
        public int Layer, FullHash, ShortHash;
        public float Length;
        public bool Loop;
        public AnimationClip Clip;
        public string SpeedParameter;
        public readonly List<AnimatorTransition> Transitions = new List<AnimatorTransition>();
    }

    internal sealed class AnimatorTransition
    {
        public AnimatorState To;
        public int Parameter;
        public bool Value;
    }

    public abstract class StateMachineBehaviour : ScriptableObject
    {
        public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateMove(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateIK(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
    }

    public class Animator : Behaviour
    {
        private static readonly Dictionary<int, string> Hashed = new Dictionary<int, string>();

        private sealed class Layer
        {
            public string Name;
            public float Weight, Time, Since;
            public int FullHash, ShortHash, StepHash;
            public float StepTime;
            public AnimatorState State;
        }

        private RuntimeAnimatorController _controller;
        private float _speed = 1f;
        internal List<Transform> Bones = new List<Transform>();
        internal List<StateMachineBehaviour> Behaviours = new List<StateMachineBehaviour>();
        internal List<string> BehaviourStates = new List<string>();
        [NonSerialized] internal readonly HashSet<int> Transitions = new HashSet<int>();
        [NonSerialized] private readonly Dictionary<int, object> _values = new Dictionary<int, object>();
        [NonSerialized] private Layer[] _layers;
        [NonSerialized] private bool _running;
        [NonSerialized] private readonly Dictionary<Transform, Quaternion> _posed = new Dictionary<Transform, Quaternion>();
        [NonSerialized] private Vector3 _deltaPosition;
        [NonSerialized] private bool _evaluated;

        public static int StringToHash(string name)
        {
            uint h = 2166136261;
            foreach (var c in name ?? "") h = (h ^ c) * 16777619;
            lock (Hashed) Hashed[(int)h] = name;
            return (int)h;
        }

        public RuntimeAnimatorController runtimeAnimatorController { get { return _controller; } set { _controller = value; Rebind(); } }
        public bool applyRootMotion { get; set; }
        public AnimatorCullingMode cullingMode { get; set; }
        public Vector3 deltaPosition { get { return _deltaPosition; } }
        /// <summary>
        /// This is always identity here, unlike Unity, which gives the rotation that root motion
        /// applied in the last evaluation; only deltaPosition is derived from the clip.
        /// </summary>
        public Quaternion deltaRotation { get { return Quaternion.identity; } }
        public float speed { get { return _speed; } set { Sync(); _speed = value; } }
        public int layerCount { get { return _controller == null ? 0 : Layers.Length; } }
        public AnimatorControllerParameter[] parameters { get { return _controller == null ? new AnimatorControllerParameter[0] : _controller.Parameters.ToArray(); } }

        public void Rebind()
        {
            _values.Clear();
            _layers = null;
            Sync();
        }

        private Layer[] Layers
        {
            get
            {
                if (_layers != null) return _layers;
                var names = _controller != null && _controller.Layers.Count > 0 ? _controller.Layers : new List<string> { "Base Layer" };
                _layers = names.Select((n, i) => new Layer { Name = n, Weight = i == 0 ? 1f : 0f, Since = Time.time }).ToArray();
                for (int i = 0; i < _layers.Length; i++) Enter(_layers[i], _controller?.States.FirstOrDefault(s => s.Layer == i), 0, 0);
                return _layers;
            }
        }

        private void OnEnable() { Sync(); }
        private void OnDisable() { Sync(); }

        private void Sync()
        {
            var now = Time.time;
            foreach (var l in Layers)
            {
                if (_running) l.Time += (now - l.Since) * _speed * (l.State?.SpeedParameter == null ? 1f : GetFloat(l.State.SpeedParameter)) / (l.State?.Length ?? 1f);
                l.Since = now;
            }
            _running = isActiveAndEnabled;
        }

        private static void Enter(Layer l, AnimatorState state, int full, int shortName)
        {
            l.State = state;
            l.FullHash = state?.FullHash ?? full;
            l.ShortHash = state?.ShortHash ?? shortName;
            l.Time = 0f;
        }

        public int GetLayerIndex(string layerName) { return _controller == null ? -1 : Array.FindIndex(Layers, l => l.Name == layerName); }
        public float GetLayerWeight(int layerIndex) { return Layers[layerIndex].Weight; }
        public void SetLayerWeight(int layerIndex, float weight) { if (layerIndex > 0) Layers[layerIndex].Weight = weight; }

        public bool HasState(int layerIndex, int stateID) { return _controller != null && _controller.States.Any(s => s.Layer == layerIndex && (s.FullHash == stateID || s.ShortHash == stateID)); }
        /// <summary>
        /// This reports only the flags the host set through AnimationHost.SetInTransition; unlike
        /// Unity, a CrossFade here never puts a layer into transition.
        /// </summary>
        public bool IsInTransition(int layerIndex) { return Transitions.Contains(layerIndex); }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            Sync();
            if (layerIndex < 0 || layerIndex >= Layers.Length) return default(AnimatorStateInfo);
            var l = Layers[layerIndex];
            return new AnimatorStateInfo(l.FullHash, l.ShortHash, l.Time, l.State?.Length ?? 1f, l.State?.Loop ?? false);
        }

        public AnimatorClipInfo[] GetCurrentAnimatorClipInfo(int layerIndex)
        {
            var clip = _evaluated && layerIndex >= 0 && layerIndex < Layers.Length ? Layers[layerIndex].State?.Clip : null;
            // The weight is always 1 here, whereas Unity reports each playing clip's blend weight.
            return clip == null ? new AnimatorClipInfo[0] : new[] { new AnimatorClipInfo(clip, 1f) };
        }

        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity) { Play(StringToHash(stateName), layer, normalizedTime); }
        /// <summary>
        /// In Unity a played state shows up in the state info only after the next evaluation; here
        /// the layer switches at once, and behaviours get OnStateExit and OnStateEnter during this
        /// call.
        /// </summary>
        public void Play(int stateNameHash, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            Sync();
            var state = _controller?.States.FirstOrDefault(s => (layer < 0 || s.Layer == layer) && (s.FullHash == stateNameHash || s.ShortHash == stateNameHash));
            int index = state?.Layer ?? Math.Max(layer, 0);
            if (index >= Layers.Length) return;
            var l = Layers[index];
            bool same = state != null ? l.State == state : l.FullHash == stateNameHash || l.ShortHash == stateNameHash;
            if (!same || !float.IsNegativeInfinity(normalizedTime))
            {
                Notify(index, false);
                string name;
                lock (Hashed) Hashed.TryGetValue(stateNameHash, out name);
                int dot = name?.LastIndexOf('.') ?? -1;
                int shortName = dot >= 0 ? StringToHash(name.Substring(dot + 1)) : stateNameHash;
                int full = dot >= 0 || name == null ? stateNameHash : StringToHash(l.Name + "." + name);
                Enter(l, state, full, shortName);
                Notify(index, true);
            }
            if (!float.IsNegativeInfinity(normalizedTime)) l.Time = normalizedTime;
        }

        /// <summary>
        /// The transition duration is ignored: the state is played at once instead of being blended
        /// over that time as in Unity.
        /// </summary>
        public void CrossFade(string stateName, float normalizedTransitionDuration, int layer = -1, float normalizedTimeOffset = float.NegativeInfinity) { Play(stateName, layer, normalizedTimeOffset); }
        public void CrossFade(int stateHashName, float normalizedTransitionDuration, int layer = -1, float normalizedTimeOffset = float.NegativeInfinity) { Play(stateHashName, layer, normalizedTimeOffset); }

        private void Notify(int layer, bool enter)
        {
            var l = Layers[layer];
            var info = GetCurrentAnimatorStateInfo(layer);
            for (int i = 0; i < Behaviours.Count; i++)
            {
                var only = BehaviourStates[i];
                if (only != null && !info.IsName(only)) continue;
                if (enter) Behaviours[i].OnStateEnter(this, info, layer);
                else Behaviours[i].OnStateExit(this, info, layer);
            }
        }

        private T Get<T>(int id)
        {
            if (_values.TryGetValue(id, out var v) && v is T t) return t;
            var p = _controller?.Parameters.FirstOrDefault(x => StringToHash(x.name) == id);
            object d = p == null ? null : p.type == AnimatorControllerParameterType.Float ? p.defaultFloat : p.type == AnimatorControllerParameterType.Int ? (object)p.defaultInt : p.defaultBool;
            return d is T dt ? dt : default(T);
        }

        public float GetFloat(string name) { return Get<float>(StringToHash(name)); }
        public int GetInteger(string name) { return Get<int>(StringToHash(name)); }
        public bool GetBool(string name) { return Get<bool>(StringToHash(name)); }
        public void SetFloat(string name, float value) { SetFloat(StringToHash(name), value); }
        public void SetFloat(int id, float value) { Sync(); _values[id] = value; }
        public void SetFloat(string name, float value, float dampTime, float deltaTime)
        {
            var current = GetFloat(name);
            SetFloat(name, dampTime <= 0f ? value : current + (value - current) * (1f - (float)Math.Exp(-deltaTime / dampTime)));
        }
        public void SetInteger(string name, int value) { _values[StringToHash(name)] = value; }
        public void SetBool(string name, bool value) { _values[StringToHash(name)] = value; }
        public void SetBool(int id, bool value) { _values[id] = value; }
        /// <summary>
        /// A trigger stays true here until ResetTrigger, whereas Unity clears it when a transition
        /// consumes it.
        /// </summary>
        public void SetTrigger(string name) { _values[StringToHash(name)] = true; }
        public void ResetTrigger(string name) { _values[StringToHash(name)] = false; }

        /// <summary>The engine's animation step, after Update and before LateUpdate, for each playing animator.</summary>
        internal static void RunPass()
        {
            foreach (var a in Engine.Live.OfType<Animator>().ToList())
                if (a.Awoken && !a.Destroyed && a.isActiveAndEnabled && a._controller != null) a.Step();
        }

        /// <summary>Evaluates the animator now, as the engine does, so its clip info is there; its time still runs with the host's.</summary>
        public void Update(float deltaTime) { _evaluated = true; }

        private void Step()
        {
            _evaluated = true;
            // The animation writes the bones' pose again, undoing last frame's IK.
            foreach (var p in _posed) if (p.Key) p.Key.localRotation = p.Value;
            _posed.Clear();
            for (int layer = 0; layer < Layers.Length; layer++)
            {
                var l = Layers[layer];
                var next = l.State?.Transitions.FirstOrDefault(t => Get<bool>(t.Parameter) == t.Value);
                if (next != null) Play(next.To.FullHash, layer);
                var state = GetCurrentAnimatorStateInfo(layer);
                var clip = l.State?.Clip;
                bool same = state.fullPathHash == l.StepHash;
                float from = same ? l.StepTime : 0f, to = state.normalizedTime;
                l.StepHash = state.fullPathHash;
                l.StepTime = to;
                if (layer == 0)
                {
                    _deltaPosition = clip == null ? Vector3.zero : transform.rotation * (Root(clip, state, to) - Root(clip, state, from));
                    // Root motion is applied here even when a script defines OnAnimatorMove, which
                    // in Unity takes over applying it; no OnAnimatorMove message or OnStateMove
                    // call is made.
                    if (applyRootMotion) transform.position += _deltaPosition;
                }
                if (clip != null) Fire(clip, state, same ? from : -1e-6f, to, l.Weight);
                for (int i = 0; i < Behaviours.Count; i++)
                    if (BehaviourStates[i] == null || state.IsName(BehaviourStates[i])) Behaviours[i].OnStateUpdate(this, state, layer);
            }
            // This is sent once per step with layer index 0, and OnStateIK is never called, unlike
            // Unity, which calls OnAnimatorIK for each layer that has its IK pass enabled.
            Messages.Send(new[] { gameObject }, "OnAnimatorIK", 0, SendMessageOptions.DontRequireReceiver);
        }

        /// <summary>Where the clip's root curves have moved the root by a normalized time, counting each loop played.</summary>
        private static Vector3 Root(AnimationClip clip, AnimatorStateInfo info, float normalizedTime)
        {
            if (!info.loop) return clip.RootPosition(Mathf.Min(normalizedTime, 1f) * clip.length);
            float loops = (float)Math.Floor(normalizedTime);
            return loops * (clip.RootPosition(clip.length) - clip.RootPosition(0f)) + clip.RootPosition((normalizedTime - loops) * clip.length);
        }

        /// <summary>Calls the clip's events whose time the state passed, by name on this object's scripts, with the parameter each takes.</summary>
        private void Fire(AnimationClip clip, AnimatorStateInfo state, float from, float to, float weight)
        {
            if (!state.loop) to = Mathf.Min(to, 1f);
            foreach (var e in clip.events)
                for (var n = Math.Max(0f, (float)Math.Floor(from)); n <= to; n++)
                {
                    var at = n + e.time / state.length;
                    if (at <= from || at > to) continue;
                    e.animatorClipInfo = new AnimatorClipInfo(clip, weight);
                    foreach (var c in GetComponents<MonoBehaviour>())
                    {
                        // Unlike Unity, an event with no matching method on any script is skipped
                        // silently, whatever its messageOptions say.
                        var m = Messages.Find(c.GetType(), e.functionName, 1) ?? Messages.Find(c.GetType(), e.functionName, 0);
                        var p = m?.GetParameters().Select(x => x.ParameterType).FirstOrDefault();
                        var arg = p == null ? null : p == typeof(AnimationEvent) ? e : p == typeof(float) ? e.floatParameter : p == typeof(int) ? e.intParameter
                            : p == typeof(string) ? e.stringParameter : p.IsEnum ? Enum.ToObject(p, e.intParameter) : (object)e.objectReferenceParameter;
                        try { m?.Invoke(c, p == null ? null : new[] { arg }); }
                        catch (System.Reflection.TargetInvocationException x) { Debug.LogException(x.InnerException, c); }
                    }
                }
        }

        public Transform GetBoneTransform(HumanBodyBones humanBoneId) { return (int)humanBoneId < Bones.Count ? Bones[(int)humanBoneId] : null; }
        public void SetBoneLocalRotation(HumanBodyBones humanBoneId, Quaternion rotation)
        {
            var bone = GetBoneTransform(humanBoneId);
            if (bone == null) return;
            if (!_posed.ContainsKey(bone)) _posed[bone] = bone.localRotation;
            bone.localRotation = rotation;
        }
    }
}

namespace Stubs
{
    /// <summary>What the animator controller assets would hold, and the transitions and bones the host decides.</summary>
    public static class AnimationHost
    {
        /// <summary>A controller with the named layers (one "Base Layer" when none are named).</summary>
        public static RuntimeAnimatorController Controller(string name, params string[] layers)
        {
            var c = new RuntimeAnimatorController { name = name };
            c.Layers.AddRange(layers.Length > 0 ? layers : new[] { "Base Layer" });
            return c;
        }

        /// <summary>Adds a state to a layer; the first state of a layer is its default state. A length of 0 takes the clip's length, else 1 s; a speed parameter multiplies the state's speed.</summary>
        public static void AddState(RuntimeAnimatorController controller, int layer, string name, float length = 0f, bool loop = false, AnimationClip clip = null, string speedParameter = null)
        {
            if (length <= 0f) length = clip != null && clip.length > 0f ? clip.length : 1f;
            controller.States.Add(new AnimatorState
            {
                Layer = layer, ShortHash = Animator.StringToHash(name), FullHash = Animator.StringToHash(controller.Layers[layer] + "." + name),
                Length = length, Loop = loop, Clip = clip, SpeedParameter = speedParameter
            });
        }

        /// <summary>In the animation step the layer leaves one state for another while a bool parameter has the value.</summary>
        public static void AddTransition(RuntimeAnimatorController controller, int layer, string from, string to, string boolParameter, bool value)
        {
            Func<string, AnimatorState> find = name => controller.States.First(s => s.Layer == layer && s.ShortHash == Animator.StringToHash(name));
            find(from).Transitions.Add(new AnimatorTransition { To = find(to), Parameter = Animator.StringToHash(boolParameter), Value = value });
        }

        public static void AddParameter(RuntimeAnimatorController controller, string name, AnimatorControllerParameterType type, float defaultValue = 0f)
        {
            controller.Parameters.Add(new AnimatorControllerParameter { name = name, type = type, defaultFloat = defaultValue, defaultInt = (int)defaultValue, defaultBool = defaultValue != 0f });
        }

        public static void SetInTransition(Animator animator, int layer, bool inTransition)
        {
            if (inTransition) animator.Transitions.Add(layer);
            else animator.Transitions.Remove(layer);
        }

        public static void SetBone(Animator animator, HumanBodyBones bone, Transform transform)
        {
            while (animator.Bones.Count <= (int)bone) animator.Bones.Add(null);
            animator.Bones[(int)bone] = transform;
        }

        /// <summary>The behaviour gets OnStateEnter when a state is played and OnStateExit when the next one is; with a state name, only for that state.</summary>
        public static void AddBehaviour(Animator animator, StateMachineBehaviour behaviour, string stateName = null)
        {
            animator.Behaviours.Add(behaviour);
            animator.BehaviourStates.Add(stateName);
        }
    }
}
