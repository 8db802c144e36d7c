/*
 * Timeline clip asset whose CreatePlayable copies the inspector Parameter and Value into its
 * behaviour and wraps it in a script playable; Blending caps let overlapping clips crossfade.
 */
using System;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

namespace Syritro.Playables
{
  [Serializable]
  public class EsperMtrlClip : PlayableAsset, ITimelineClipAsset
  {
    public string Parameter;
    public float Value;
    
    private ScriptPlayable<EsperMtrlBehaviour> behaviourScriptable;
    private EsperMtrlBehaviour behaviour = new EsperMtrlBehaviour();

    public ClipCaps clipCaps { get { return ClipCaps.Blending; } }

    public override Playable CreatePlayable(PlayableGraph graph, GameObject owner)
    {
      behaviour.Parameter = Parameter;
      behaviour.Value = Value;
      // Zero inputs: the clip is a leaf whose weight the track mixer reads.
      behaviourScriptable = ScriptPlayable<EsperMtrlBehaviour>.Create(graph, behaviour, 0);
      return behaviourScriptable;
    }
  }
}
