/*
 * Timeline track of WwiseClips, bound to a GameObject that serves as the sound source handed to
 * WwiseMixer; each clip is labeled with its event name.
 */
using System;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

namespace Syritro.Playables
{
    [Serializable]
    [TrackClipType(typeof(WwiseClip))]
    [TrackColor(1.0f, 1.0f, 1.0f)]
    [TrackBindingType(typeof(GameObject))]
    public class WwiseTrack : TrackAsset
    {
        public override Playable CreateTrackMixer(PlayableGraph graph, GameObject go, int inputCount)
        {
            // The mixer gets one input per clip.
            return ScriptPlayable<WwiseMixer>.Create(graph, inputCount);
        }

        /// <summary>
        /// sets display name to event name so we can keep track of things better
        /// </summary>
        protected override Playable
        CreatePlayable(PlayableGraph graph, GameObject go, TimelineClip clip)
        {
            // Clips of another asset type keep their name; the default playable creation runs
            // either way.
            WwiseClip wwiseClip = clip.asset as WwiseClip;

            if (wwiseClip != null)
            {
                clip.displayName = wwiseClip.SndEvent;
            }

            return base.CreatePlayable(graph, go, clip);
        }
    }
}
