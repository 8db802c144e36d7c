/*
 * Triggers a topic on an actor when the player clicks this object or gazes at it for
 * _stareDuration seconds (3 by default). Triggering optionally enters the conversation without the
 * entry line, performs the configured concept, and adds the configured choice as a transient
 * input. Leaving the gaze before the time is up cancels the pending trigger.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;

public class ConversationTopicTrigger : MonoBehaviour, IGazeEnterHandler, IGazeExitHandler, IPointerClickHandler
{
    [SerializeField]
    private ConversationActor _actor;

    [SerializeField]
    private string _concept;

    [SerializeField]
    private string _userChoiceId;

    [SerializeField]
    private float _stareDuration = 3.0f;

    private Coroutine _stareCoroutine;

    [SerializeField]
    private bool _startConversation;

    private WaitForSeconds _wait;

    public string Concept
    {
        get { return _concept; }
        set { _concept = value; }
    }

    public string UserChoiceID
    {
        get { return _userChoiceId; }
        set { _userChoiceId = value; }
    }

    public void OnGazeEnter(DollyGazeEventData eventData)
    {
        _stareCoroutine = StartCoroutine(CheckStare());
    }

    public void OnGazeExit(DollyGazeEventData eventData)
    {
        if (_stareCoroutine != null)
        {
            StopCoroutine(_stareCoroutine);
            _stareCoroutine = null;
        }
    }

    private IEnumerator CheckStare()
    {
        // The wait is created on the first stare and cached, so later changes to _stareDuration do
        // not take effect.
        if (_wait == null)
        {
            _wait = new WaitForSeconds(_stareDuration);
        }

        yield return _wait;

        // The handle is cleared before triggering, so a later gaze exit does not try to stop a
        // finished coroutine.
        _stareCoroutine = null;
        OnStare();
    }

    private void OnStare()
    {
        TriggerTopic();
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        TriggerTopic();
    }

    private void TriggerTopic()
    {
        if (_actor == null)
        {
            return;
        }

        if (!_actor.InConversation && _startConversation)
        {
            // Passes false so no "enter_convo" line plays; the topic's concept is performed
            // instead. Without _startConversation, the concept is still performed outside a
            // conversation.
            _actor.EnterConversation(false);
        }

        _actor.PerformLine(_concept);

        if (!string.IsNullOrEmpty(_userChoiceId))
        {
            _actor.AddTransientUserInputs(_userChoiceId);
        }
    }
}
