using NodeCanvas.Framework;
using ParadoxNotion.Design;
using UnityEngine;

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
            // There is no readiness wait here, unlike the other fade actions, so App.Instance must
            // already exist.
            if (Syritro.App.Instance.Player.PlayerFader.FadeAnimator.IsInTransition(0))
            {
                Debug.LogWarning("Cancelling fade because player is mid fade.");
                EndAction();
                return;
            }
            // The fader's controller is swapped only for this fade. The original is restored in
            // the fade-out callback before the action ends.
            if (AnimatorControllerOverride != null)
            {
                _originalController = Syritro.App.Instance.Player.PlayerFader.FadeAnimator.runtimeAnimatorController;
                Syritro.App.Instance.Player.PlayerFader.FadeAnimator.runtimeAnimatorController = AnimatorControllerOverride;
            }
            // Only the fade-out callback is passed, so the action ends when that callback fires.
            Syritro.App.Instance.Player.PlayerFader.Fade(OnFadeOutComplete: OnFadeOutComplete);
        }

        private void OnFadeOutComplete()
        {
            if (AnimatorControllerOverride != null)
            {
                Syritro.App.Instance.Player.PlayerFader.FadeAnimator.runtimeAnimatorController = _originalController;
            }
            EndAction();
        }
    }
}
