/*
 * An actor that is in conversation whenever it is enabled. Entering a conversation starts a
 * coroutine that asks the RuleEngine for an idle-concept line every 0.1 seconds until the
 * conversation ends. The PlayDialogAnim overloads cancel the previous voice-over, show a localized
 * subtitle, can hand player control to a dummy tool, and post a Wwise event with a cookie. When
 * the event ends, SoundCallback releases the tool and the playing id only if that event is still
 * current. It then clears that line's subtitle and tells OnComplete whether the line finished
 * without being replaced.
 */
using System;
using Syritro;
using UnityEngine;
using IEnumerator = System.Collections.IEnumerator;

public class OmnipresentActor : MonoBehaviour, IActor
{
    /// <summary>
    /// A per-playback token carried through Wwise. Cancel is set when a newer line starts, so
    /// OnComplete receives false for a superseded line.
    /// </summary>
    private class VoCookie
    {
        public readonly Action<bool> OnComplete;
        public readonly int SubtitleId;
        public bool Cancel;

        public VoCookie(Action<bool> onComplete, int subtitleId)
        {
            OnComplete = onComplete;
            SubtitleId = subtitleId;
        }
    }

    public RuleEngine RuleEngine;

    private Coroutine _convoCoroutine;
    /// <summary>
    /// Zero means nothing is playing; Speaking reads this field.
    /// </summary>
    private uint _currentAkPlayingId;
    private VoCookie _curVoCookie;

    private ActorDataProvider _dataProvider;
    public string ActorName;

    [SerializeField] private PlayerTool _lockedOutDummyTool; // Context: Dummy Tool consumes player controls while lockout is enabled.

    /// <summary>
    /// The id of the latest subtitle. Each cookie copies it so that the end callback clears that
    /// particular subtitle.
    /// </summary>
    private int _subtitleId;

    public bool InConversation { get; private set; }

    public string ConversationContext { get; set; }

    public bool Speaking => _currentAkPlayingId != 0;

    public ConversationVoiceRecognizer VoiceRecognizer => RuleEngine.VoiceRecognizer;

    private void Awake()
    {
        _dataProvider = ActorDataProvider.Create(ActorName);
    }

    private void OnEnable()
    {
        // Enabling and disabling map to entering and exiting, so toggling the component starts and
        // stops the idle poll.
        EnterConversation(true);
    }

    private void OnDisable()
    {
        ExitConversation();
    }

    public void EnterConversation(bool performConcept = true)
    {
        // This guard against re-entry means the enter line and the poll coroutine start only once
        // per conversation.
        if (InConversation)
        {
            return;
        }

        InConversation = true;

        // Any leftover poll is stopped before a new one starts.
        if (_convoCoroutine != null)
        {
            StopCoroutine(_convoCoroutine);
            _convoCoroutine = null;
        }

        if (performConcept)
        {
            PerformLine("enter_convo");
        }
        _convoCoroutine = StartCoroutine(PollConvo());
    }

    public void ExitConversation()
    {
        if (!InConversation)
        {
            return;
        }

        InConversation = false;

        if (_convoCoroutine != null)
        {
            StopCoroutine(_convoCoroutine);
            _convoCoroutine = null;
        }
        // The exit line is performed after the poll has stopped.
        PerformLine("exit_convo");
    }

    public void EnableActiveListening()
    {
        EnterConversation(true);
    }

    public void DisableActiveListening()
    {
        ExitConversation();
    }

    private IEnumerator PollConvo()
    {
        // The concept id is looked up once per conversation, not on every tick.
        var conceptId = RuleEngine.VariableStringMapper["concept_idle"];
        var wait = new WaitForSeconds(0.1f);
        while (InConversation)
        {
            RuleEngine.PerformLine(this, conceptId);
            yield return wait;
        }
    }

    public bool OnUserKeyword(UserChoice keyword)
    {
        // The choice is handed to the engine first, and then the user_response concept runs; the
        // method returns true in every case.
        RuleEngine.SetUserKeyword(keyword);
        PerformLine("user_response");
        return true;
    }

    public void PerformLine(string concept)
    {
        // Unity's null check means a missing or destroyed engine skips the line.
        if (RuleEngine)
        {
            RuleEngine.PerformLine(this, concept);
        }
    }

    public ActorDataProvider GetDataProvider()
    {
        return _dataProvider;
    }

    public void PlayDialogAnim(string animName, Action<bool> onComplete)
    {
        PlayAudioFunction(animName, onComplete);
    }

    public void PlayDialogAnim(string animName, Action<bool> onComplete, bool disableController = false)
    {
        PlayAudioFunction(animName, onComplete, disableController);
    }

    public void PlayDialogAnim(DialogAnimSpec spec)
    {
        PlayAudioFunction(spec.AnimName, spec.OnComplete, spec.DisableController, spec.ActorName);
    }

    private void PlayAudioFunction(string animName, Action<bool> onComplete, bool disableController = false, string actorName = null)
    {
        if (_curVoCookie != null)
        {
            // Flags the old cookie so that its completion reports false when its end-of-event
            // callback arrives.
            _curVoCookie.Cancel = true;
        }

        AkSoundEngine.StopPlayingID(_currentAkPlayingId);
        // The animation name doubles as the subtitle's localization key.
        ShowDialogText(actorName, animName, null);

        // Example: an animation named greet posts the Wwise event Play_greet.
        var animEvent = "Play_" + animName;

        if (_lockedOutDummyTool != null)
        {
            // Controls are locked only when the caller asks for it and a dummy tool is assigned.
            if (disableController)
            {
                _lockedOutDummyTool.SetAsCurrentTool();
            }
        }

        // End-of-event is the type the callback acts on; duration and play-position flags are
        // requested alongside it.
        var flags = (uint) (AkCallbackType.AK_EndOfEvent | AkCallbackType.AK_Duration | AkCallbackType.AK_EnableGetSourcePlayPosition);

        // The cookie captures the _subtitleId that ShowDialogText has just set.
        _curVoCookie = new VoCookie(onComplete, _subtitleId);
        _currentAkPlayingId = AkSoundEngine.PostEvent(animEvent, Camera.main.gameObject, flags, SoundCallback, _curVoCookie);
    }

    private void SoundCallback(object cookie, AkCallbackType type, object inInfo)
    {
        if (type == AkCallbackType.AK_EndOfEvent)
        {
            var callbackInfo = inInfo as AkEventCallbackInfo;
            // Only the current playback releases the tool and resets the id, so the end of a
            // superseded event leaves the newer one alone.
            if (callbackInfo != null && callbackInfo.playingID == _currentAkPlayingId)
            {
                if (_lockedOutDummyTool != null)
                {
                    _lockedOutDummyTool.RemoveTool();
                }
                _currentAkPlayingId = 0;
            }

            var voCookie = (VoCookie) cookie;

            // The subtitle is cleared by the id captured at post time, not by the latest id.
            ClearDialogText(voCookie.SubtitleId);

            // True means the line was not replaced before it ended.
            voCookie.OnComplete(!voCookie.Cancel);

            // clear our current cookie if we are still the current one
            if (_curVoCookie == voCookie)
            {
                _curVoCookie = null;
            }
        }
    }

    public void SetVisibleUserInputs(System.Collections.Generic.List<UserChoice> userOptions, bool clearPrevious) { }
    public void ShowDialogText(string s)
    {
        if (DollyApp.Instance)
        {
            DollyApp.Instance.Player.SubtitleManager.SetText(s, -1f);
        }
    }

    private void ShowDialogText(string actorName, string s, float? timeout = -1f)
    {
        // A subtitle needs the setting on, an app instance and a non-empty key. Otherwise, or if
        // the key localizes to empty, the last subtitle is cleared instead.
        if (UserSettings.ShowSubtitles && DollyApp.Instance && !string.IsNullOrEmpty(s))
        {
            var localizedText = DollyApp.Instance.Localization[s];

            if (!string.IsNullOrEmpty(localizedText))
            {
                // Without an explicit speaker, the key is tag_ plus this actor's name, so an
                // ActorName of Narrator becomes tag_Narrator.
                actorName = !string.IsNullOrEmpty(actorName) ? actorName : $"tag_{ActorName}";
                var localizedActorName = DollyApp.Instance.Localization[actorName];
                // The result reads as speaker, colon, line, with a trailing newline.
                localizedText = $"{localizedActorName}: {localizedText}\n";

                _subtitleId = DollyApp.Instance.Player.SubtitleManager.SetText(localizedText, timeout);
                return;
            }
        }

        if (DollyApp.Instance)
        {
            DollyApp.Instance.Player.SubtitleManager.ClearText(_subtitleId);
        }
    }

    private void ClearDialogText(int subtitleTextId)
    {
        if (DollyApp.Instance)
        {
            DollyApp.Instance.Player.SubtitleManager.ClearText(subtitleTextId);
        }
    }

    public void AddTransientUserInputs(string keyword) { }

    void IActor.SendMessage(string message)
    {
        // Forwards to Unity's Component.SendMessage, which calls the named method on the scripts
        // of this GameObject.
        SendMessage(message);
    }
}
