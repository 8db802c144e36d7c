/*
 * Timeline track of SubtitleClips, drawn magenta. Its mixer is a SubtitleMixer with one input per
 * clip, which decides which clip's subtitle is shown.
 */
using System;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

namespace Syritro.Playables
{
    [Serializable]
    [TrackClipType(typeof(SubtitleClip))]
    [TrackColor(1.0f, 0.0f, 1.0f)]
    public class SubtitleTrack : TrackAsset
    {
        public override Playable CreateTrackMixer(PlayableGraph graph, GameObject go, int inputCount)
        {
            return ScriptPlayable<SubtitleMixer>.Create(graph, inputCount);
        }
    }
}
