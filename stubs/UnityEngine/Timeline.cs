// Stand-in for UnityEngine.Timeline: timeline, track and clip data built in code; tracks make their mixer and clip playables through the project's overrides.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Playables;

namespace UnityEngine.Timeline
{
    [Flags]
    public enum ClipCaps { ClipIn = 4, Blending = 16 }

    public interface ITimelineClipAsset
    {
        ClipCaps clipCaps { get; }
    }

    public interface IPropertyCollector
    {
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class TrackColorAttribute : Attribute
    {
        public TrackColorAttribute(float r, float g, float b) { color = new Color(r, g, b); }
        public Color color { get; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class TrackClipTypeAttribute : Attribute
    {
        public readonly Type inspectedType;
        public TrackClipTypeAttribute(Type clipClass) { inspectedType = clipClass; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class TrackBindingTypeAttribute : Attribute
    {
        public readonly Type type;
        public TrackBindingTypeAttribute(Type type) { this.type = type; }
    }

    [Serializable]
    public class TimelineClip
    {
        public double start { get; set; }
        public double duration { get; set; } = 5d;
        public double end { get { return start + duration; } }
        public Object asset { get; set; }
        public string displayName { get; set; } = "";
        public double easeOutDuration { get; set; }
        public double blendOutDuration { get; set; }
        public bool hasBlendOut { get { return blendOutDuration > 0d; } }
        public double mixOutDuration { get { return hasBlendOut ? blendOutDuration : easeOutDuration; } }
    }

    public abstract class TrackAsset : PlayableAsset
    {
        [SerializeField] private List<TimelineClip> m_Clips = new List<TimelineClip>();

        internal List<TimelineClip> Clips { get { return m_Clips; } }
        internal double End { get { return m_Clips.Count == 0 ? 0d : m_Clips.Max(c => c.end); } }

        public IEnumerable<TimelineClip> GetClips() { return m_Clips; }

        public TimelineClip CreateDefaultClip()
        {
            var type = GetType().GetCustomAttributes(typeof(TrackClipTypeAttribute), true).Cast<TrackClipTypeAttribute>().FirstOrDefault()?.inspectedType;
            return AddClip(type != null ? CreateInstance(type) : null);
        }

        public TimelineClip CreateClip<T>() where T : PlayableAsset { return AddClip(CreateInstance<T>()); }

        private TimelineClip AddClip(Object asset)
        {
            var clip = new TimelineClip { asset = asset, start = End, displayName = asset != null ? asset.GetType().Name : "" };
            m_Clips.Add(clip);
            return clip;
        }

        public virtual Playable CreateTrackMixer(PlayableGraph graph, GameObject go, int inputCount) { return new Playable(graph.Data.Add(null, inputCount)); }

        protected virtual Playable CreatePlayable(PlayableGraph graph, GameObject gameObject, TimelineClip clip)
        {
            var asset = clip.asset as PlayableAsset;
            return asset != null ? asset.CreatePlayable(graph, gameObject) : new Playable(graph.Data.Add(null, 0));
        }

        public virtual void GatherProperties(PlayableDirector director, IPropertyCollector driver) { }

        public override Playable CreatePlayable(PlayableGraph graph, GameObject go)
        {
            var mixer = CreateTrackMixer(graph, go, m_Clips.Count).Node;
            mixer.Duration = End;
            for (int i = 0; i < m_Clips.Count; i++)
            {
                var input = CreatePlayable(graph, go, m_Clips[i]).Node;
                if (input != null) input.Duration = m_Clips[i].duration;
                GraphData.Connect(input, mixer, i);
            }
            return new Playable(mixer);
        }
    }

    public class AnimationTrack : TrackAsset
    {
        public Vector3 position { get; set; }
        public Quaternion rotation { get; set; } = Quaternion.identity;
    }

    public class TimelineAsset : PlayableAsset
    {
        [SerializeField] private List<TrackAsset> m_Tracks = new List<TrackAsset>();

        public override double duration { get { return m_Tracks.Count == 0 ? 0d : m_Tracks.Max(t => t.End); } }

        public IEnumerable<TrackAsset> GetOutputTracks() { return m_Tracks; }

        public T CreateTrack<T>(string name) where T : TrackAsset, new()
        {
            var track = CreateInstance<T>();
            track.name = name;
            m_Tracks.Add(track);
            return track;
        }

        public override Playable CreatePlayable(PlayableGraph graph, GameObject go)
        {
            var root = graph.Data.Add(null, 0);
            root.Duration = duration;
            for (int i = 0; i < m_Tracks.Count; i++) GraphData.Connect(m_Tracks[i].CreatePlayable(graph, go).Node, root, i);
            return new Playable(root);
        }
    }
}
