/*
 * Timeline track that accepts FaceFxClip clips, binds to a CharacterFaceFx, and creates a
 * FaceFxMixer with one input per clip.
 */
using System;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

namespace Syritro.Playables
{
  [Serializable]
  [TrackColor(1.0f, 1.0f, 1.0f)]
  [TrackClipType(typeof(FaceFxClip))]
  [TrackBindingType(typeof(CharacterFaceFx))]
  public class FaceFxTrack : TrackAsset
  {
    public override Playable CreateTrackMixer(PlayableGraph graph, GameObject go, int inputCount)
    {
      return ScriptPlayable<FaceFxMixer>.Create(graph, inputCount);
    }

    public override void GatherProperties(PlayableDirector director, IPropertyCollector driver)
    {
      // Adds nothing beyond the base property gathering.
      base.GatherProperties(director, driver);
    }
  }
}
