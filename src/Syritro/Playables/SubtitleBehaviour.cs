/*
 * Timeline behaviour that shows one localized subtitle line prefixed by the speaker, then clears
 * it using the id the subtitle manager returned.
 */
using System;
using UnityEngine;
using UnityEngine.Playables;

namespace Syritro.Playables
{
    [Serializable]
    public class SubtitleBehaviour : PlayableBehaviour
    {
        public string ActorName;
        public string Line;

        private int _subtitleId;

        public void ShowSub()
        {
            if (DollyApp.Instance == null)
            {
                return;
            }
            var localizedLine = DollyApp.Instance.Localization[Line];
            var localizedActorName = DollyApp.Instance.Localization[ActorName];

            // Subtitles must be enabled and both localized strings non-empty. For example, actor
            // Guide and line Hello become "Guide: Hello" followed by a newline.
            if (UserSettings.ShowSubtitles && !string.IsNullOrEmpty(localizedLine) && !string.IsNullOrEmpty(localizedActorName)) 
            {
                localizedLine = string.Format("{0}: {1}\n", localizedActorName, localizedLine);
                _subtitleId = DollyApp.Instance.Player.SubtitleManager.SetText(localizedLine);
            }
            else
            {
                HideSub();
            }
        }

        public void HideSub()
        {
            if (DollyApp.Instance == null)
            {
                return;
            }
            // Before any ShowSub succeeds, the stored id is still 0.
            DollyApp.Instance.Player.SubtitleManager.ClearText(_subtitleId);
        }
    }
}
