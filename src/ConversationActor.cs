/*
 * Drives one actor's side of a conversation. Entering makes the actor the conversation tool's
 * actor, updates the UI, and starts a coroutine that performs the idle concept through the
 * RuleEngine every 0.1 seconds. A user choice is passed to the rule engine and then answered with
 * a "user_response" line. Each dialog line is tracked by an AnimTask, so a newer line cancels an
 * older one. Dialog text is localized and sent either to subtitles or to the actor UI. The visible
 * choice list is the persistent choices plus up to three recent transient ones, pushed to the tool
 * whenever either list changes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.EventSystems;
using Syritro;
using UnityEngine.Serialization;
using Debug = UnityEngine.Debug;
using App = DollyApp;

[RequireComponent(typeof(TooltipObject))]
public class ConversationActor : MonoBehaviour, IActor, IPointerClickHandler
{
    private const string tooltipKey = "tooltip_start_conversation";

    public RuleEngine RuleEngine;
    [SerializeField]
    private ConversationTarget _charController;

    [SerializeField]
    private ConversationTool _conversationTool;

    [SerializeField]
    private ConversationActorUI _conversationUi;

    [SerializeField]
    [FormerlySerializedAs("ActorName")]
    public string _actorName;

    /// <summary>
    /// Handle of the idle polling coroutine, or null when not listening; Enable and
    /// DisableActiveListening keep at most one loop running.
    /// </summary>
    private Coroutine _convoCoroutine;

    /// <summary>
    /// Most recently started dialog line; starting another marks it Canceled, and a routine clears
    /// it only if it is still its own task.
    /// </summary>
    private AnimTask _curDialogAnim;

    public bool InConversation { get; private set; }
    private readonly string _autoConvoConcept = "auto_convo";
    /// <summary>
    /// Persistent choices, kept free of duplicates by SetVisibleUserInputs.
    /// </summary>
    private readonly List<UserChoice> _userChoices = new List<UserChoice>();

    /// <summary>
    /// Transient choices, most recent first; only the first three are shown.
    /// </summary>
    private readonly List<UserChoice> _transientUserChoices = new List<UserChoice>();

    private ActorDataProvider _dataProvider;

    public string ConversationContext { get; set; }

    public ConversationActorUI ActorUI { get => _conversationUi; }

    public string ActorName
    {
        get { return _actorName; }
        // Re-running InitActorData keeps the data provider and the UI's displayed name in step
        // with the new name.
        set { _actorName = value; InitActorData(); }
    }

    public ConversationTarget ConversationTarget
    {
        get { return _charController; }
        set { _charController = value; }
    }

    public ConversationTool ConversationTool { get => _conversationTool; set => _conversationTool = value; }
    public ConversationVoiceRecognizer VoiceRecognizer { get => RuleEngine.VoiceRecognizer; }

    private void OnEnable()
    {
        InitActorData();
    }

    /// <summary>
    /// Called from OnEnable and the ActorName setter. If no UI is assigned it borrows the tool's
    /// UI, and if no target is assigned it adds a NoAnimConversationTarget so later
    /// ConversationTarget calls have an object. Once set, the target is reused on later calls.
    /// </summary>
    public void InitActorData()
    {
        _dataProvider = ActorDataProvider.Create(ActorName);

        if (_conversationUi == null && _conversationTool != null)
        {
            _conversationUi = _conversationTool.ConversationUi;
        }

        if (_conversationUi != null)
        {
            _conversationUi.SetActorName(ActorName);
        }

        if (ConversationTarget == null)
        {
            ConversationTarget = gameObject.AddComponent<NoAnimConversationTarget>();
        }
    }

	public void EnterConversation(bool performConcept)
    {
        // Ignored while already in a conversation, while the target is still talking, or when the
        // object is inactive, since coroutines cannot be started on an inactive object.
        if (InConversation || ConversationTarget.IsTalking || !gameObject.activeInHierarchy)
        {
            return;
        }

        // The tool gets its actor before it is made current, so the actor is already set when the
        // tool is enabled.
        _conversationTool.Actor = this;
        _conversationTool.SetAsCurrentTool();
        InConversation = true;
        if (_conversationUi != null)
        {
            _conversationUi.SetInConversation(InConversation);
        }

        if (performConcept)
        {
            PerformLine("enter_convo");
        }

        EnableActiveListening();
    }

    public void AutoStartConvo()
    {
        PerformLine(_autoConvoConcept);
    }

    public void ExitConversation()
    {
        if (!InConversation)
        {
            return;
        }
        // The tool is removed and the idle loop stopped before "exit_convo" is performed, so that
        // line does not compete with the idle concept.
        _conversationTool.RemoveTool();
        InConversation = false;

        if (_conversationUi != null)
        {
            _conversationUi.SetInConversation(InConversation);
        }

        DisableActiveListening();
        PerformLine("exit_convo");
    }

    //idle convo loop
    private IEnumerator PollConvo()
    {
        // The concept id is looked up once. The WaitForSeconds is reused on every pass, and the
        // loop ends by itself once the component is disabled.
        ChatVariableId conceptId = RuleEngine.VariableStringMapper["concept_idle"];

        WaitForSeconds wait = new WaitForSeconds( 0.1f );
        while( enabled )
        {
            RuleEngine.PerformLine( this, conceptId );
            yield return wait;
        }
    }

    [Obsolete]
    public void EnableUserExit()
    {
    }

    [Obsolete]
    public void DisableUserExit()
    {
    }

    [UsedImplicitly]
    [ContextMenu("Enable Active Listening")]
    public void EnableActiveListening()
    {
        // Stops any loop that is already running, so repeated calls do not stack idle pollers.
        if (_convoCoroutine != null)
        {
            StopCoroutine(_convoCoroutine);
            _convoCoroutine = null;
        }

        _convoCoroutine = StartCoroutine(PollConvo());

        if (_conversationUi != null)
        {
            _conversationUi.SetIsActiveListening(true);
        }
    }

    [UsedImplicitly]
    [ContextMenu("Disable Active Listening")]
    public void DisableActiveListening()
    {
        if (_convoCoroutine != null)
        {
            StopCoroutine(_convoCoroutine);
            _convoCoroutine = null;
        }

        if (_conversationUi != null)
        {
            _conversationUi.SetIsActiveListening(false);
        }
    }

    /// <summary>
    /// Always reports the keyword as handled; the actual work runs later in a coroutine.
    /// </summary>
    public bool OnUserKeyword(UserChoice userChoice)
    {
        StartCoroutine(OnUserChoice(userChoice));

        return true;
    }

    private IEnumerator OnUserChoice(UserChoice userChoice)
    {
        // Clears the persistent choices; transient ones remain, because SetDialogUi re-adds them.
        SetVisibleUserInputs(null, true);

        if (!string.IsNullOrEmpty(userChoice.ReactionDialogKey))
        {
            // The reaction line starts without waiting, so it plays while the rule engine
            // processes the choice.
            PlayDialogAnim(userChoice.ReactionDialogKey, null);
        }

        // "user_response" is performed only after the rule engine's keyword routine has finished.
        yield return StartCoroutine(RuleEngine.SetUserKeywordRoutine(userChoice));

        PerformLine("user_response");
    }

    public void PerformLine(string concept)
    {
        RuleEngine.PerformLine(this, concept);
    }

    public ActorDataProvider GetDataProvider()
    {
        return _dataProvider;
    }

    public void PlayDialogAnim(string animName, Action<bool> onComplete)
    {
        PlayDialogAnim(animName, onComplete, false);
    }

    public void PlayDialogAnim(string animName, Action<bool> onComplete, bool disableController)
    {
        StartCoroutine(PlayDialogAnimRoutine(null, animName, false, onComplete));
    }

    public void PlayDialogAnim(DialogAnimSpec dialogSpec)
    {
        StartCoroutine(PlayDialogAnimRoutine(dialogSpec.ActorName, dialogSpec.AnimName, dialogSpec.ShowInSubtitles, dialogSpec.OnComplete));
    }

    public IEnumerator PlayDialogAnimRoutine(string actorName, string animName, Action<bool> onComplete)
    {
        return PlayDialogAnimRoutine(actorName, animName, false, onComplete);
    }

    /// <summary>
    /// Shows the text, cancels the previous line and plays the animation. If there is no name or
    /// the target reports no such line, it waits one second instead. For example, if line B starts
    /// while line A plays, A is marked Canceled; A's onComplete then gets false and _curDialogAnim
    /// stays B.
    /// </summary>
    public IEnumerator PlayDialogAnimRoutine(string actorName, string animName, bool showInSubtitles, Action<bool> onComplete)
    {
        ShowDialogText(actorName, animName, showInSubtitles);

        AnimTask thisAnim = new AnimTask();

        if (_curDialogAnim != null)
        {
            _curDialogAnim.Canceled = true;
        }
        _curDialogAnim = thisAnim;

        bool animFound = false;

        if (!string.IsNullOrEmpty(animName))
        {
            // An aborted callback also marks the line Canceled, so onComplete receives true only
            // for a line that was neither aborted nor replaced.
            animFound = ConversationTarget.PlayConversationLine(animName,
                (aborted) =>
                {
                    thisAnim.Complete = true;
                    thisAnim.Canceled |= aborted;
                });
        }

        if (animFound)
        {
            // Polls each frame until the target's callback runs. NoAnimConversationTarget calls it
            // synchronously, so the loop is skipped.
            while (!thisAnim.Complete)
            {
                yield return null;
            }
        }
        else
        {
            yield return new WaitForSeconds(1f);
        }

        if (onComplete != null)
        {
            // Text is cleared only when a callback was supplied; otherwise it stays until another
            // line replaces it.
            ClearDialogText();
            onComplete(!thisAnim.Canceled);
        }

        // Cleared only if no newer line has replaced this one.
        if (_curDialogAnim == thisAnim)
        {
            _curDialogAnim = null;
        }
    }

    /// <summary>
    /// With clearPrevious false, new options are merged into the existing ones; options already
    /// present are skipped.
    /// </summary>
    public void SetVisibleUserInputs(List<UserChoice> userOptions, bool clearPrevious)
    {
        if (clearPrevious)
        {
            _userChoices.Clear();
        }

        if (userOptions != null)
        {
            foreach (UserChoice userChoice in userOptions)
            {
                if (!_userChoices.Contains(userChoice))
                {
                    _userChoices.Add(userChoice);
                }
            }
        }

        SetDialogUi();
    }

    public void AddTransientUserInputs(string choiceId)
    {
        UserChoice userChoice = RuleEngine.GetUserChoiceById(choiceId);
        // Removing and then inserting at the front moves a repeated id to the front instead of
        // duplicating it. For example, [a,b,c,d] plus c becomes [c,a,b,d], of which c, a, b are
        // shown.
        _transientUserChoices.Remove(userChoice);
        _transientUserChoices.Insert(0, userChoice);
        SetDialogUi();
    }

    private void SetDialogUi()
    {
        // Builds a fresh list of the persistent choices followed by at most three transient ones.
        List<UserChoice> full = new List<UserChoice>(_userChoices);

        for (int count = 0; count < 3 && count < _transientUserChoices.Count; count++)
        {
            full.Add(_transientUserChoices[count]);
        }

        _conversationTool.SetDialogUi(full);

        if (_conversationUi != null)
        {
            _conversationUi.SetUserChoiceAvailable(full.Count > 0);
        }
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        // A click only starts a conversation, with its "enter_convo" line; clicking during one has
        // no effect.
        if (!InConversation)
        {
            EnterConversation(true);
        }
    }

    public void ShowDialogText(string dialogKey)
    {
        ShowDialogText(null, dialogKey, false, -1);
    }

    public void ShowDialogText(string actorName, string dialogKey, float ? timeout = -1)
    {
        ShowDialogText(actorName, dialogKey, false, timeout);
    }

    /// <summary>
    /// With no App instance or an empty key, the text is cleared. An empty translation also clears
    /// it. The speaker name comes from actorName, or else the key "tag_" plus _actorName (for
    /// example "tag_bob"), and the result reads "Name: text". Subtitles are used only when
    /// requested and enabled in settings; otherwise the actor UI shows the text.
    /// </summary>
    public void ShowDialogText(string actorName, string dialogKey, bool showInSubtitles = false, float? timeout = -1)
    {
        if (App.Instance && !string.IsNullOrEmpty(dialogKey))
        {
            string dialog = App.Instance.Localization[dialogKey];

            if (string.IsNullOrEmpty(dialog))
            {
                ClearDialogText();
            }
            else
            {
                actorName = !string.IsNullOrEmpty(actorName) ? actorName : string.Format("tag_{0}",_actorName);
                string name = App.Instance.Localization[actorName];
                dialog = string.Format("{0}: {1}", name, dialog);

                if (showInSubtitles && UserSettings.ShowSubtitles)
                {
                    App.Instance.Player.SubtitleManager.SetText( dialog );
                }
                else if (_conversationUi != null)
                {
                    _conversationUi.SetActorDialog(dialog);
                }
            }
        }
        else
        {
            ClearDialogText();
        }
    }

    private void ClearDialogText()
    {
        // Clears both outputs, since ShowDialogText may have written to either one.
        if (App.Instance)
        {
            App.Instance.Player.SubtitleManager.ClearText();
        }
        if (_conversationUi != null)
        {
            _conversationUi.SetActorDialog( null );
        }
    }

    /// <summary>
    /// Forwards to Unity's Component.SendMessage, which calls the method named by message on this
    /// GameObject's components.
    /// </summary>
    void IActor.SendMessage(string message)
    {
        SendMessage(message);
    }

    /// <summary>
    /// Shared between the routine and the target's completion callback, which sets its flags.
    /// </summary>
    private class AnimTask
    {
        public bool Complete;
        public bool Canceled;
    }
}
