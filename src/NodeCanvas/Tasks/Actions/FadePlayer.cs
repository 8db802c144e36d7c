/*
 * A NodeCanvas action that runs the player fader's Fade and ends when its fade-out completes. It
 * can swap in another animator controller for that one fade and restore the previous one
 * afterwards. Unlike the other fade actions, it does not wait for app readiness, so App.Instance
 * must already exist.
 */
using NodeCanvas.Framework;
using ParadoxNotion.Design;
using UnityEngine;
using App = DollyApp;

namespace NodeCanvas.Tasks.Actions
{
    [Name("Fade Player")]
    [Category("Syritro/Player")]
    public class FadePlayer : ActionTask
    {
        public RuntimeAnimatorController AnimatorControllerOverride;
        private RuntimeAnimatorController _originalController;

        protected override void OnExecute()
        {
            // A fade already in transition on layer 0 is not interrupted; the action ends with a
            // warning.
            if (App.Instance.Player.PlayerFader.FadeAnimator.IsInTransition(0))
            {
                Debug.LogWarning("Cancelling fade because player is mid fade.");
                EndAction();
                return;
            }
            if (AnimatorControllerOverride != null)
            {
                // The current controller is kept so OnFadeOutComplete can put it back once the
                // fade-out finishes.
                _originalController = App.Instance.Player.PlayerFader.FadeAnimator.runtimeAnimatorController;
                App.Instance.Player.PlayerFader.FadeAnimator.runtimeAnimatorController = AnimatorControllerOverride;
            }
            App.Instance.Player.PlayerFader.Fade(onFadeOutComplete: OnFadeOutComplete);
        }

        private void OnFadeOutComplete()
        {
            if (AnimatorControllerOverride != null)
            {
                App.Instance.Player.PlayerFader.FadeAnimator.runtimeAnimatorController = _originalController;
            }
            EndAction();
        }
    }
}
