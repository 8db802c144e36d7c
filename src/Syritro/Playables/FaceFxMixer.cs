/*
 * Each frame, hands every FaceFx clip on the bound character's track that character, the
 * timeline's root time and an active flag from its mix weight.
 */
using System;
using UnityEngine;
using UnityEngine.Playables;

namespace Syritro.Playables
{
  [Serializable]
  public class FaceFxMixer : PlayableBehaviour
  {
    /// <summary>
    /// Does nothing until the track is bound to a CharacterFaceFx.
    /// </summary>
    public override void ProcessFrame(Playable playable, FrameData info, object playerData)
    {
      CharacterFaceFx characterFaceFx = playerData as CharacterFaceFx;
      if (characterFaceFx == null)
      {
        return;
      }

      int inputCount = playable.GetInputCount();
      for (int i = 0; i < inputCount; i++)
      {
        ScriptPlayable<FaceFxBehaviour> inputPlayable = (ScriptPlayable<FaceFxBehaviour>)playable.GetInput(i);
        FaceFxBehaviour behaviour = inputPlayable.GetBehaviour();

        float inputWeight = playable.GetInputWeight(i);

        // Only weights above 0.99 count as active, so blend regions read as inactive; the root
        // playable's time is passed, and each behaviour derives its own local time from
        // frame-to-frame differences.
        behaviour.Execute(
          info,
          characterFaceFx,
          (inputWeight > 0.99f),
          playable.GetGraph().GetRootPlayable(0).GetTime(),
          (float)(playable.GetDuration())
          );
      }
    }
  }
}
