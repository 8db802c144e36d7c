/*
 * Keeps the subtitle preference in PlayerPrefs and labels a toggle button with localized text once
 * Localization is ready.
 */
using JetBrains.Annotations;
using Syritro;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using App = DollyApp;

public class UserSettings : MonoBehaviour
{
    public static bool ShowSubtitles
    {
        // Stored as 1 or 0; a missing key reads as off.
        get { return PlayerPrefs.GetInt("UserSettings_ShowSubtitles", 0) != 0; }
        private set { PlayerPrefs.SetInt("UserSettings_ShowSubtitles", value ? 1 : 0); }
    }

    [SerializeField]
    private Text _toggleSubtitlesText = null;

    private IEnumerator Start()
    {
        yield return Localization.IsReady();
        UpdateSubtitleText();
    }

    private void UpdateSubtitleText()
    {
        // The label names the action a press would take: "on" text while subtitles are off, and
        // "off" text while they are on.
        _toggleSubtitlesText.text = !ShowSubtitles ? App.Instance.Localization["menu_subtitles_on"] : App.Instance.Localization["menu_subtitles_off"];
    }

    [UsedImplicitly]
    public void ToggleSubtitles()
    {
        ShowSubtitles = !ShowSubtitles;
        UpdateSubtitleText();
    }
}
