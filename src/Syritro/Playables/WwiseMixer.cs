/*
 * Mixer that hands each clip's behaviour the track's bound GameObject every frame, along with a
 * flag for whether that clip is fully weighted.
 */
using System;
using UnityEngine;
using UnityEngine.Playables;

namespace Syritro.Playables
{
    [Serializable]
    public class WwiseMixer : PlayableBehaviour
    {
        /// <summary>
        /// setup to get manual control of playback behaviour.  Set event per second
        /// </summary>
        public override void ProcessFrame(Playable playable, FrameData info, object playerData)
        {
            GameObject sndSource = playerData as GameObject;

            // Without a bound object, no clip runs.
            if (!sndSource)
            {
                return;
            }

            var inputCount = playable.GetInputCount();

            for (var i = 0; i < inputCount; i++)
            {
                var inputPlayable = (ScriptPlayable<WwiseBehaviour>)playable.GetInput(i);
                WwiseBehaviour input = inputPlayable.GetBehaviour();

                var inputWeight = playable.GetInputWeight(i);

                // Only a weight above 0.99 counts as active, so a clip that is blending in does
                // not post until it is nearly at full weight.
                input.Execute(info, sndSource, inputWeight > 0.99f, playable.GetGraph().GetRootPlayable(0).GetTime());
            }
        }
    }
}
