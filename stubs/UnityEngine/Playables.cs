// Stand-in for UnityEngine.Playables: a small playable graph and a PlayableDirector that plays a TimelineAsset's tracks through the project's mixers and clip behaviours.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Timeline;

namespace UnityEngine.Playables
{
    public enum PlayState { Paused, Playing }

    /// <summary>
    /// This struct is empty here. Unity's FrameData carries deltaTime, weight, effectivePlayState
    /// and more, and behaviours in this stub cannot read any of them.
    /// </summary>
    public struct FrameData
    {
    }

    [Serializable]
    public abstract class PlayableBehaviour
    {
        public virtual void OnGraphStart(Playable playable) { }
        public virtual void OnBehaviourPlay(Playable playable, FrameData info) { }
        public virtual void OnBehaviourPause(Playable playable, FrameData info) { }
        public virtual void PrepareFrame(Playable playable, FrameData info) { }
        public virtual void ProcessFrame(Playable playable, FrameData info, object playerData) { }
        public virtual void OnPlayableDestroy(Playable playable) { }

        internal PlayableBehaviour Copy() { return (PlayableBehaviour)MemberwiseClone(); }
    }

    internal sealed class PlayableNode
    {
        internal GraphData Graph;
        internal PlayableBehaviour Behaviour;
        internal readonly List<PlayableNode> Inputs = new List<PlayableNode>();
        internal readonly List<float> Weights = new List<float>();
        internal PlayableNode Output;
        internal double Time, Duration = double.PositiveInfinity;
        internal bool Active;
    }

    internal sealed class GraphData
    {
        internal readonly List<PlayableNode> Nodes = new List<PlayableNode>();

        internal PlayableNode Add(PlayableBehaviour behaviour, int inputCount)
        {
            var node = new PlayableNode { Graph = this, Behaviour = behaviour };
            for (int i = 0; i < inputCount; i++) { node.Inputs.Add(null); node.Weights.Add(0f); }
            Nodes.Add(node);
            return node;
        }

        internal static void Connect(PlayableNode source, PlayableNode destination, int port)
        {
            while (destination.Inputs.Count <= port) { destination.Inputs.Add(null); destination.Weights.Add(0f); }
            destination.Inputs[port] = source;
            if (source != null) source.Output = destination;
        }
    }

    /// <summary>
    /// Only GetRootPlayable exists here. Unity's PlayableGraph also has Play, Stop, Evaluate,
    /// Destroy and other members, whereas this director drives its graph itself.
    /// </summary>
    public struct PlayableGraph
    {
        internal readonly GraphData Data;

        internal PlayableGraph(GraphData data) { Data = data; }

        public Playable GetRootPlayable(int index) { return new Playable(Data.Nodes.Where(n => n.Output == null).ElementAt(index)); }
    }

    public struct Playable
    {
        internal readonly PlayableNode Node;

        internal Playable(PlayableNode node) { Node = node; }

        public int GetInputCount() { return Node.Inputs.Count; }
        public Playable GetInput(int inputIndex) { return new Playable(Node.Inputs[inputIndex]); }
        public float GetInputWeight(int inputIndex) { return Node.Weights[inputIndex]; }
        public PlayableGraph GetGraph() { return new PlayableGraph(Node.Graph); }
        public double GetTime() { return Node.Time; }
        public double GetDuration() { return Node.Duration; }
    }

    public struct ScriptPlayable<T> where T : PlayableBehaviour, new()
    {
        private readonly PlayableNode _node;

        private ScriptPlayable(PlayableNode node) { _node = node; }

        public static ScriptPlayable<T> Create(PlayableGraph graph, int inputCount = 0) { return new ScriptPlayable<T>(graph.Data.Add(new T(), inputCount)); }
        public static ScriptPlayable<T> Create(PlayableGraph graph, T template, int inputCount = 0)
        {
            return new ScriptPlayable<T>(graph.Data.Add(template == null ? new T() : (T)template.Copy(), inputCount));
        }

        public T GetBehaviour() { return (T)_node.Behaviour; }

        public static implicit operator Playable(ScriptPlayable<T> playable) { return new Playable(playable._node); }
        public static explicit operator ScriptPlayable<T>(Playable playable)
        {
            if (playable.Node != null && !(playable.Node.Behaviour is T))
                throw new InvalidCastException("Can't cast Playable to ScriptPlayable<" + typeof(T).Name + ">.");
            return new ScriptPlayable<T>(playable.Node);
        }
    }

    public abstract class PlayableAsset : ScriptableObject
    {
        public abstract Playable CreatePlayable(PlayableGraph graph, GameObject owner);
        public virtual double duration { get { return double.PositiveInfinity; } }
    }

    /// <summary>
    /// There is no playOnAwake here, so nothing plays until Play is called. Unity's director has
    /// that setting and it is on by default.
    /// </summary>
    public class PlayableDirector : MonoBehaviour
    {
        [Serializable]
        private class Binding
        {
            public Object Key, Value;
        }

        [SerializeField] private PlayableAsset m_PlayableAsset;
        [SerializeField] private List<Binding> m_Bindings = new List<Binding>();
        [NonSerialized] private double _time;
        [NonSerialized] private PlayState _state;
        [NonSerialized] private GraphData _graph;
        [NonSerialized] private PlayableNode _root;
        [NonSerialized] private List<TrackAsset> _tracks;

        public PlayableAsset playableAsset
        {
            get { return m_PlayableAsset; }
            set
            {
                if (ReferenceEquals(m_PlayableAsset, value)) return;
                if (_graph != null) Stop();
                m_PlayableAsset = value;
            }
        }

        public double time { get { return _time; } set { _time = value; } }
        public double duration { get { return m_PlayableAsset != null ? m_PlayableAsset.duration : 0d; } }
        public PlayState state { get { return _state; } }

        public void SetGenericBinding(Object key, Object value)
        {
            var binding = m_Bindings.FirstOrDefault(b => ReferenceEquals(b.Key, key));
            if (binding == null) m_Bindings.Add(new Binding { Key = key, Value = value });
            else binding.Value = value;
        }

        private object BindingOf(Object key)
        {
            var value = m_Bindings.FirstOrDefault(b => ReferenceEquals(b.Key, key))?.Value;
            return value ? value : null;
        }

        public void Play()
        {
            if (m_PlayableAsset == null || _state == PlayState.Playing) return;
            Build();
            _state = PlayState.Playing;
            foreach (var mixer in _root.Inputs) SetActive(mixer, true);
            EvaluateAt(_time, 0f);
        }

        public void Pause()
        {
            if (_state != PlayState.Playing) return;
            _state = PlayState.Paused;
            foreach (var node in _graph.Nodes) SetActive(node, false);
        }

        public void Stop()
        {
            _state = PlayState.Paused;
            _time = 0d;
            DestroyGraph();
        }

        public void Evaluate()
        {
            if (m_PlayableAsset == null) return;
            Build();
            EvaluateAt(_time, 0f);
        }

        private void Update()
        {
            if (_state != PlayState.Playing || _graph == null) return;
            var next = _time + Time.deltaTime;
            if (next < duration)
            {
                _time = next;
                EvaluateAt(next, Time.deltaTime);
                return;
            }
            // A director added in code holds its last frame at the end (the engine's default wrap mode).
            _time = duration;
            EvaluateAt(duration, Time.deltaTime);
        }

        private void OnDestroy()
        {
            DestroyGraph();
        }

        private void Build()
        {
            if (_graph != null) return;
            _graph = new GraphData();
            var graph = new PlayableGraph(_graph);
            _root = m_PlayableAsset.CreatePlayable(graph, gameObject).Node;
            _tracks = (m_PlayableAsset as TimelineAsset)?.GetOutputTracks().ToList() ?? new List<TrackAsset>();
            foreach (var node in _graph.Nodes.ToList())
                if (node.Behaviour != null) Call(() => node.Behaviour.OnGraphStart(new Playable(node)));
        }

        private void DestroyGraph()
        {
            if (_graph == null) return;
            var graph = _graph;
            foreach (var node in graph.Nodes) SetActive(node, false);
            _graph = null;
            _root = null;
            foreach (var node in graph.Nodes)
                if (node.Behaviour != null) Call(() => node.Behaviour.OnPlayableDestroy(new Playable(node)));
        }

        /// <summary>
        /// Each clip is either fully on (weight 1) or fully off (weight 0) over start to end, and
        /// its local time is just t minus start. Unity's timeline blends overlapping clips with
        /// ease curves and applies clipIn and timeScale to a clip's local time.
        /// </summary>
        private void EvaluateAt(double t, float deltaTime)
        {
            var graph = _graph;
            var info = new FrameData();
            _root.Time = t;
            for (int j = 0; j < _tracks.Count && j < _root.Inputs.Count; j++)
            {
                var mixer = _root.Inputs[j];
                if (mixer == null) continue;
                mixer.Time = t;
                var clips = _tracks[j].Clips;
                var active = new List<PlayableNode>();
                for (int i = 0; i < clips.Count && i < mixer.Inputs.Count; i++)
                {
                    var input = mixer.Inputs[i];
                    var on = t >= clips[i].start && t < clips[i].end;
                    mixer.Weights[i] = on ? 1f : 0f;
                    if (input == null) continue;
                    if (on)
                    {
                        input.Time = t - clips[i].start;
                        active.Add(input);
                    }
                    SetActive(input, on);
                }
                var playerData = BindingOf(_tracks[j]);
                Call(() => mixer.Behaviour?.PrepareFrame(new Playable(mixer), info));
                foreach (var input in active) Call(() => input.Behaviour?.PrepareFrame(new Playable(input), info));
                foreach (var input in active) Call(() => input.Behaviour?.ProcessFrame(new Playable(input), info, playerData));
                Call(() => mixer.Behaviour?.ProcessFrame(new Playable(mixer), info, playerData));
                if (_graph != graph) return;
            }
        }

        private static void SetActive(PlayableNode node, bool on)
        {
            if (node == null || node.Active == on) return;
            node.Active = on;
            if (node.Behaviour == null) return;
            if (on) Call(() => node.Behaviour.OnBehaviourPlay(new Playable(node), new FrameData()));
            else Call(() => node.Behaviour.OnBehaviourPause(new Playable(node), new FrameData()));
        }

        private static void Call(Action callback)
        {
            try { callback(); }
            catch (Exception e) { Debug.LogException(e); }
        }
    }
}
