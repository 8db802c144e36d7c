/*
 * A NodeCanvas action that waits for the app to be ready, then fades the player's fader to
 * invisible over FadeTime. It ends either right after starting the fade or when the fader reports
 * completion.
 */
using System.Collections;
using NodeCanvas.Framework;
using ParadoxNotion.Design;
using UnityEngine;
using App = DollyApp;

namespace NodeCanvas.Tasks.Actions
{
    [Category("Syritro/Player")]
    public class FadeInPlayer : ActionTask
    {
        public float FadeTime;
        public bool EndActionOnPlay;

        protected override void OnExecute()
        {
            StartCoroutine(FadeOut());
        }

        private IEnumerator FadeOut()
        {
            yield return Syritro.App.IsReady();
            // A fade already in transition on animator layer 0 is left alone and the action ends
            // with a warning.
            if (App.Instance.Player.PlayerFader.FadeAnimator.IsInTransition(0))
            {
                Debug.LogWarning("Cancelling fade because player is mid fade.");
                EndAction();
            }
            else if (EndActionOnPlay)
            {
                // EndActionOnPlay ends the action in the same frame, without waiting for the fade
                // to finish.
                App.Instance.Player.PlayerFader.FadeToInvisible(overrideFadeTime: FadeTime);
                EndAction();
            }
            else
            {
                App.Instance.Player.PlayerFader.FadeToInvisible(OnComplete, FadeTime);
            }
        }

        private void OnComplete()
        {
            EndAction();
        }
    }
}
