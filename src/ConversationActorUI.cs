/*
 * Drives one dialog canvas that shows either the localized text of a touched user choice or the
 * actor's current line in a fixed color. Every public setter stores its state and then calls
 * UpdateUI, which works out visibility again from the stored flags, the expiry timestamps and
 * UserSettings.ShowSubtitles. The delayed coroutines clear nothing themselves. They call UpdateUI
 * again once the wait has passed, and by then the timestamp checks drop the expired text. User
 * choice state always takes priority over actor text.
 */
using UnityEngine;

[RequireComponent(typeof(ConversationActorUITextController))]
public class ConversationActorUI : MonoBehaviour
{
    [SerializeField] private Canvas _dialogCanvas;
    [SerializeField] private ConversationActorUITextController _textController;
    [SerializeField, Tooltip("Updated in OnEnable.  Toggle behavior to see changes take effect.")] private float _userChoiceClearTime = 2f;
    [SerializeField, Tooltip("Updated in OnEnable.  Toggle behavior to see changes take effect.")] private float _dialogClearTime = 5f;

    // Private Members
    [System.NonSerialized] private bool _userInConversation;
    private bool _isActiveListening;
    private float _clearTime;
    private Coroutine _clearDialogCoroutune;
    private YieldInstruction _userChoiceClearWait;
    private YieldInstruction _dialogClearWait;

    private bool _textLocked;
    private string _actorName;
    private string _actorText;
    private string _userChoiceText;
    private float _actorTextTime;
    private float _userChoiceTextTime;
    private bool _userChoicesAvailable;

    private void OnEnable()
    {
        _userChoiceClearWait = new WaitForSeconds(_userChoiceClearTime);
        _dialogClearWait = new WaitForSeconds(_dialogClearTime);
    }

    // Standard UI Methods
    public void OnVoiceRecListening(bool isListening)
    {
        _textLocked = isListening;
        if (!_textLocked)
        {
            // When listening ends, the shown text is wiped at once and any pending delayed clear
            // in the text controller is stopped.
            _textController.Clear(true);
        }
    }

    public void OnTouch(UserChoice userChoice, bool isTouched)
    {
        // DialogKey is preferred over FullText, and a release or a null choice yields null.
        var dialog = isTouched && userChoice != null ? userChoice.DialogKey ?? userChoice.FullText : null;
        if (isTouched)
        {
            if (!string.IsNullOrEmpty(dialog))
            {
                // MaxValue keeps the choice text from expiring in UpdateUI for as long as the
                // choice stays touched.
                _userChoiceTextTime = float.MaxValue;
            }

            SetUserChoiceText(dialog);
        }
        else
        {
            // After release the text lives until now plus _userChoiceClearTime. The coroutine
            // refreshes after the same wait, so the expiry check at the top of UpdateUI then
            // clears it.
            _userChoiceTextTime = Time.time + _userChoiceClearTime;
            StartCoroutine(DelayedClearUserChoiceTextRoutine(_userChoiceClearWait));
        }
    }

    public void OnClick(PlayerTool.ButtonType type)
    {
        UpdateUI();
    }

    // Called By Controller
    public void SetInConversation(bool inConversation)
    {
        _userInConversation = inConversation;
        UpdateUI();
    }

    public void SetIsActiveListening(bool isActiveListening)
    {
        _isActiveListening = isActiveListening;
        UpdateUI();
    }

    public void SetActorName(string actorName)
    {
        _actorName = actorName;
        UpdateUI();
    }

    public void SetActorDialog(string text)
    {
        _actorText = text;
        _actorTextTime = Time.time + _dialogClearTime;
        // The routine only refreshes. For example, a line set at time 10 with a clear time of 5
        // stays visible outside a conversation until 15 and hides on this refresh.
        StartCoroutine(DelayedClearUserChoiceTextRoutine(_dialogClearWait));
        UpdateUI();
    }

    public void SetUserChoiceAvailable(bool available)
    {
        _userChoicesAvailable = available;
        UpdateUI();
    }

    private void SetUserChoiceText(string text)
    {
        if (DollyApp.Instance != null)
        {
            // Text is stored and shown only when the app singleton exists; the key is looked up
            // through its Localization indexer.
            _userChoiceText = DollyApp.Instance.Localization[text];
            UpdateUI();
        }
    }

    private System.Collections.IEnumerator DelayedClearUserChoiceTextRoutine(YieldInstruction yieldInstruction)
    {
        yield return yieldInstruction;
        UpdateUI();
    }

    private void UpdateUI()
    {
        // Expired choice text is dropped here, so any refresh after its deadline clears it.
        if (_userChoiceTextTime < Time.time)
        {
            _userChoiceText = null;
        }

        // With subtitles on, actor text shows during a conversation or active listening, and
        // otherwise only until _actorTextTime.
        var showActorText = !string.IsNullOrEmpty(_actorText) &&
                            ((_userInConversation || _isActiveListening) && UserSettings.ShowSubtitles ||
                            (UserSettings.ShowSubtitles && _actorTextTime > Time.time));

        var showUserChoiceText = !string.IsNullOrEmpty(_userChoiceText);

        // The canvas stays on while choices are available, even when there is no text to show.
        var show = UserSettings.ShowSubtitles && showActorText || _userChoicesAvailable || showUserChoiceText;

        // Enabled is written only on a change, so routine refreshes leave the canvas alone.
        if (show != _dialogCanvas.enabled)
        {
            _dialogCanvas.enabled = show;
        }

        // Choice state wins over actor text. When choices are available but none is touched, this
        // passes null and shows an empty line.
        if (showUserChoiceText || _userChoicesAvailable)
        {
            _textController.SetText(_userChoiceText);
        }
        else if (showActorText)
        {
            // Only argument {1} appears in the format, so the line is shown in color without the
            // name.
            _textController.SetText(string.Format("<color=#fde45a>{1}</color>", _actorName, _actorText));
        }
        else
        {
            _textController.SetText(null);
        }
    }
}
