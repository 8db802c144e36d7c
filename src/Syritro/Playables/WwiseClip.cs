/*
 * Clip asset for a sound event that allows clip-in. On graph build it creates a WwiseBehaviour
 * playable carrying the clip's event name.
 */
using System;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

namespace Syritro.Playables
{
    [Serializable]
    public class WwiseClip : PlayableAsset, ITimelineClipAsset
    {
        public string SndEvent;
        public ClipCaps clipCaps
        {
            get { return ClipCaps.ClipIn; }
        }

        ScriptPlayable<WwiseBehaviour> behaviourScriptable;
        WwiseBehaviour behaviour = new WwiseBehaviour();

        public override Playable CreatePlayable(PlayableGraph graph, GameObject owner)
        {
            // The playable is also kept in a field, which is replaced on each graph build.
            behaviourScriptable = ScriptPlayable<WwiseBehaviour>.Create(graph, behaviour);

            behaviourScriptable.GetBehaviour().SndEvent = SndEvent;

            return behaviourScriptable;
        }
    }
}
