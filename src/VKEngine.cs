/*
 * Runs a question-and-response test between a question actor and a response actor. Enabling resets
 * the tally, loads topics from the data asset and subscribes to the trigger handler. Each
 * NextQuestion plays the question line and then the answer line while the handler records one
 * attempt, and the handler's reaction updates the tally and the machine display. After the data's
 * total question count, EndVK writes results to the blackboard and disables the component, which
 * unsubscribes and unloads the topics.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using NodeCanvas.Framework;
using Syritro;

[RequireComponent(typeof(VKTopicManager))]
public class VKEngine : MonoBehaviour
{
    [SerializeField] private ConversationVoiceRecognizer _voiceRecognizer;
    [SerializeField] VKTopicManager _topicManager;
    [SerializeField] VKMachineController _machineController;
    [SerializeField] VKNotepad _notepad;
    [SerializeField] VKResponseActor _vkResponseActor;
    [SerializeField] VKQuestionActor _vkQuestionActor;
    [SerializeField] Blackboard _blackboard;
    [SerializeField] VKData _vkData;
    [SerializeField] VKTriggerHandler _triggerHandler;
    [SerializeField] VKTool _vkTool;

    /// <summary>
    /// Counts questions begun since the last enable; it is checked against the data's total both to
    /// refuse extra questions and to end the session.
    /// </summary>
    private int _questionsAsked;

    public VKResponseTally Tally;

    /// <summary>
    /// Read in Start once the app is ready; the reaction, input and range handlers take their sound
    /// event names from it.
    /// </summary>
    VKPreferences _vkPreferences;

    /// <summary>
    /// Response type of the current question, used when a successful reaction arrives to decide
    /// which tally to raise.
    /// </summary>
    VKResponseType _lastResponseType;
    UserChoice _nextQuestionUserChoice;
    
    List<UserChoice> _userChoices;

    public ConversationVoiceRecognizer VoiceRecognizer
    {
        get => _voiceRecognizer;
    }

    private void Awake()
    {
        _userChoices = new List<UserChoice>();
        _nextQuestionUserChoice = new UserChoice(string.Empty, "Next", "Next");

        _userChoices.Add(_nextQuestionUserChoice);
    }

    private IEnumerator Start()
    {
        if(App.Instance == null)
        {
            yield return App.IsReady();
        }
        _vkPreferences = App.Instance.Preferences.GetPreference<VKPreferences>();
    }

    public VKResponseActor CurrentVKResponseActor
    {
        get => _vkResponseActor;
        set => _vkResponseActor = value;
    }

    public VKQuestionActor CurrentVKQuestionActor
    {
        get => _vkQuestionActor;
        set => _vkQuestionActor = value;
    }

    private void OnEnable()
    {
        if(_vkResponseActor)
        {
            _vkResponseActor.enabled = true;
            _vkResponseActor.EnterConversation(false);
        }

        _topicManager.Load(_vkData);
        
        if(_vkResponseActor)
        {
            _vkResponseActor.SetVisibleUserInputs(_userChoices, true);
            _machineController.SetCharacter(_vkResponseActor.CharController);
        }

        // Subscribed here and removed in OnDisable, so each enable and disable cycle keeps one
        // registration per handler.
        _triggerHandler.Reaction += OnReaction;
        _triggerHandler.ReceivedInput += OnReceivedInput;

        // The counts and the notepad reset on every enable, so re-enabling starts a fresh session.
        _questionsAsked = 0;
        Tally.Human = 0;
        Tally.Inconclusive = 0;
        Tally.Replicant = 0;
        _notepad.UpdateNotepad(Tally);
    }

    private void OnDisable()
    {
        if(_vkResponseActor)
        {
            _vkResponseActor.ExitConversation();
            _vkResponseActor.enabled = false;
        }

        if(_topicManager)
        {
            _topicManager.Unload();
        }

        if(_triggerHandler)
        {
            _triggerHandler.Reaction -= OnReaction;
            _triggerHandler.ReceivedInput -= OnReceivedInput;
        }
    }

    /// <summary>
    /// Begin the next VK inquiry, or end the VK if no more questions are available.
    /// </summary>
    public void NextQuestion()
    {
        // With 3 matching, 2 non-matching and 1 neutral responses, TotalQuestions is 6, and a
        // seventh call only logs the warning.
        if(_questionsAsked < _vkData.TotalQuestions)
        {
            VKQuestionResponse questionResponse = _topicManager.NextQuestionResponse();
            _lastResponseType = questionResponse.ResponseType;

            // Counted before the lines play, so the completion callback can tell whether this was
            // the last question.
            _questionsAsked++;
            _triggerHandler.StartAttempt();

            _vkTool.SetAsCurrentTool();

            // Nested callbacks fix the order: question line, then response line, then the attempt
            // ends, results are shown, and the session ends after the last question. The
            // completion flags are not checked, so a cancelled line still finishes the attempt.
            _vkQuestionActor.PlayDialogAnim(questionResponse.QuestionKey, (bool questionActorDialogComplete) => 
            {
                _vkResponseActor.PlayDialogAnim(questionResponse.Response.DialogKey, (bool responseActorDialogComplete) => 
                {
                    _triggerHandler.EndAttempt();
                    OnPostAttempt();
                    if (_questionsAsked >= _vkData.TotalQuestions)
                    {
                        EndVK();
                    }
                });
            });
        }
        else
        {
            Log.Warn(Tag.Conversation, "Trying to ask more VK questions than VKData attempts allows.");
        }
    }
    
    void OnReaction(VKTriggerReactionType reactionType)
    {
        // A successful reaction is credited according to the current response type. A failed click
        // also blurs the display, triggers static and plays the failed-click sound before it
        // counts as inconclusive.
        switch (reactionType)
        {
            case VKTriggerReactionType.Success:
                OnSuccessfulReaction(_lastResponseType);
                break;
            case VKTriggerReactionType.FailureClick:
                _machineController.DisplayBlur = true;
                _machineController.TriggerStatic();
                AkSoundEngine.PostEvent(_vkPreferences.FailedClickAudioEventName, _machineController.gameObject);
                OnFailedReaction();
                break;
            case VKTriggerReactionType.FailureNoClick:
                OnFailedReaction();
                break;
        }
    }

    void OnReceivedInput()
    {
        AkSoundEngine.PostEvent(_vkPreferences.AttemptAudioEventName, _machineController.gameObject);
        _machineController.ReceivedInput();
    }

    void OnFailedReaction()
    {
        _machineController.SetVUMeter(VUStateMachine.VUState.Wrong);
        Tally.Inconclusive++;
    }

    void OnSuccessfulReaction(VKResponseType responseType)
    {
        // Other response types fall to the default case and leave both the tally and the meter
        // unchanged.
        switch (responseType)
        {
            case VKResponseType.Human:
                _machineController.SetVUMeter(VUStateMachine.VUState.Right);
                Tally.Human++;
                break;
            case VKResponseType.Replicant:
                _machineController.SetVUMeter(VUStateMachine.VUState.Left);
                Tally.Replicant++;
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Calls cleanup and state setup, in the case of VK.
    /// </summary>
    void OnPostAttempt()
    {
        // Clears the attempt's display state and meter before recording the tally and playing the
        // scribble sound from the notepad.
        _vkTool.RemoveTool();
        _machineController.DisplayBlur = false;
        _machineController.SetVUMeter(VUStateMachine.VUState.Default);
        _notepad.UpdateNotepad(Tally);
        AkSoundEngine.PostEvent(_vkPreferences.ScribbleAudioEventName, _notepad.gameObject);
        _vkResponseActor.SetVisibleUserInputs(_userChoices, true);
    }

    void EndVK()
    {
        // Each blackboard variable is optional and is written only when found; CharacterType is
        // stored as the enum's integer value.
        Variable endVK = _blackboard.GetVariable("EndVK");
        if(endVK != null)
        {
            endVK.value = true;
        }

        Variable characterType = _blackboard.GetVariable("CharacterType");
        if(characterType != null)
        {
            characterType.value = (int)_vkData.CharacterType;
        }

        this.enabled = false;
    }

    /// <summary>
    /// Range entry and exit keep the handler's range flag, the detect animation state and the range
    /// sounds in step.
    /// </summary>
    public void OnEnterTriggerRange()
    {
        _triggerHandler.IsInTriggerRange = true;
        _machineController.SetDetect(true);
        AkSoundEngine.PostEvent(_vkPreferences.StartRangeAudioEventName, _machineController.gameObject);
    }

    public void OnExitTriggerRange()
    {
        _triggerHandler.IsInTriggerRange = false;
        _machineController.SetDetect(false);
        AkSoundEngine.PostEvent(_vkPreferences.EndRangeAudioEventName, _machineController.gameObject);
    }
}
