/*
 * A NodeCanvas action that waits for the app to be ready, then fades the player's fader to visible
 * over FadeTime and ends when the fader calls OnComplete.
 */
using System.Collections;
using NodeCanvas.Framework;
using ParadoxNotion.Design;
using UnityEngine;
using App = DollyApp;

namespace NodeCanvas.Tasks.Actions
{
    [Category("Syritro/Player")]
    public class FadeOutPlayer : ActionTask
    {
        public float FadeTime;

        protected override void OnExecute()
        {
            StartCoroutine(FadeIn());
        }

        private IEnumerator FadeIn()
        {
            yield return Syritro.App.IsReady();
            // Skips the fade and ends at once if animator layer 0 is mid-transition.
            if (App.Instance.Player.PlayerFader.FadeAnimator.IsInTransition(0))
            {
                Debug.LogWarning("Cancelling fade because player is mid fade.");
                EndAction();
            }
            else
            {
                App.Instance.Player.PlayerFader.FadeToVisible(OnComplete, FadeTime);
            }
        }

        private void OnComplete()
        {
            EndAction();
        }
    }
}
