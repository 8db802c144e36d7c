/*
 * Timeline clip asset that creates a FaceFxBehaviour playable and copies the line, actor name,
 * sound and dialog-box settings onto the playable's own behaviour instance.
 */
using System;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

namespace Syritro.Playables
{
  [Serializable]
  public class FaceFxClip : PlayableAsset, ITimelineClipAsset
  {
    public string ActorName;
    public string SpeakLine;
    public bool PlaySound = true;
    public bool ShowCharacterDialogBox = false;

    private ScriptPlayable<FaceFxBehaviour> behaviourScriptable;
    private FaceFxBehaviour behaviour = new FaceFxBehaviour();

    /// <summary>
    /// ClipIn lets the clip start partway into its content.
    /// </summary>
    public ClipCaps clipCaps { get { return ClipCaps.ClipIn; } }

    public override Playable CreatePlayable(PlayableGraph graph, GameObject owner)
    {
      // Settings are written after creation, through GetBehaviour, so they land on the instance
      // the graph runs; Duration is set later from the animation.
      behaviourScriptable = ScriptPlayable<FaceFxBehaviour>.Create(graph, behaviour);
      behaviourScriptable.GetBehaviour().Line = SpeakLine;
      behaviourScriptable.GetBehaviour().ActorName = ActorName;
      behaviourScriptable.GetBehaviour().PlaySound = PlaySound;
      behaviourScriptable.GetBehaviour().ShowCharacterDialogBox = ShowCharacterDialogBox;

      return behaviourScriptable;
    }
  }
}
