/*
 * Timeline clip asset for a subtitle. When the graph is built, it creates a SubtitleBehaviour
 * playable and copies the clip's ActorName and Line into it, so edits to the clip reach the
 * behaviour on the next graph build.
 */
using System;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

namespace Syritro.Playables
{
    [Serializable]
    public class SubtitleClip : PlayableAsset, ITimelineClipAsset
    {
        public string ActorName;
        public string Line;
        
        private ScriptPlayable<SubtitleBehaviour> _behaviourScriptable;
        private SubtitleBehaviour _behaviour = new SubtitleBehaviour();

        public ClipCaps clipCaps
        {
            get;
            private set;
        }

        public override Playable CreatePlayable(PlayableGraph graph, GameObject owner)
        {
            _behaviourScriptable = ScriptPlayable<SubtitleBehaviour>.Create(graph, _behaviour);

            _behaviourScriptable.GetBehaviour().Line = Line;
            _behaviourScriptable.GetBehaviour().ActorName = ActorName;

            return _behaviourScriptable;
        }
    }
}
