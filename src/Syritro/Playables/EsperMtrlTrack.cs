/*
 * Timeline track that accepts EsperMtrlClip clips, binds to an EsperMaterialController, and builds
 * an EsperMtrlMixer with one input per clip.
 */
using System;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

namespace Syritro.Playables
{
  [Serializable]
  [TrackColor(1.0f, 1.0f, 1.0f)]
  [TrackClipType(typeof(EsperMtrlClip))]
  [TrackBindingType(typeof(EsperMaterialController))]
  public class EsperMtrlTrack : TrackAsset
  {
    public override Playable CreateTrackMixer(PlayableGraph graph, GameObject go, int inputCount)
    {
      // The mixer receives this track's bound controller as playerData in ProcessFrame.
      return ScriptPlayable<EsperMtrlMixer>.Create(graph, inputCount);
    }

    public override void GatherProperties(PlayableDirector director, IPropertyCollector driver)
    {
      base.GatherProperties(director, driver);
    }
  }
}
