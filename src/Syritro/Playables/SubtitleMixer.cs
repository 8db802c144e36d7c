using UnityEngine.Playables;

namespace Syritro.Playables
{
    [System.Serializable]
    public class SubtitleMixer : PlayableBehaviour
    {
        private SubtitleBehaviour _lastBehavior;

        /// <summary>
        /// A clip's subtitle is shown while its weight is above zero and hidden otherwise.
        /// </summary>
        public override void ProcessFrame(Playable playable, FrameData info, object playerData)
        {
            int inputCount = playable.GetInputCount();

            for (int i = 0; i < inputCount; i++)
            {
                ScriptPlayable<SubtitleBehaviour> inputPlayable = (ScriptPlayable<SubtitleBehaviour>)playable.GetInput(i);
                SubtitleBehaviour input = inputPlayable.GetBehaviour();

                float inputWeight = playable.GetInputWeight(i);

                if (inputWeight > 0f)
                {
                    // ShowSub fires once each time a clip becomes the shown one, not every frame the
                    // clip is active; hiding a clip lets it be shown again when it returns.
                    if (_lastBehavior != input)
                    {
                        _lastBehavior = input;
                        input.ShowSub();
                    }
                }
                else
                {
                    input.HideSub();
                    if (_lastBehavior == input)
                    {
                        _lastBehavior = null;
                    }
                }
            }
        }
    }
}
