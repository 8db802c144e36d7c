/*
 * Keeps a character's behaviour tree in step with its controller. Each frame, Update picks
 * Talking, Attentive, Interacting or Idle from the controller's flags and from whether the player
 * is present. SetBehaviorState then runs a coroutine that waits for a delay and for the controller
 * to be free before it stores the state and sends "UpdateState" to the BehaviourTreeOwner. Gaze
 * enter and exit start and stop a coroutine that asks the conversation rule engine for a line
 * after a random 5–10 second look. Player entry triggers an acknowledgment line and marks the
 * character as sharing the player's node.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using NodeCanvas.BehaviourTrees;
using ParadoxNotion.Services;
using UnityEngine;
using UnityEngine.Events;
using Random = UnityEngine.Random;

public class CharacterBehaviour : MonoBehaviour, IGazeEnterHandler, IGazeExitHandler
{
    public enum BehaviorState
    {
        Idle,
        Interacting,
        Attentive,
        Talking,
    }

    public enum CharacterGender
    {
        Male,
        Female
    }

    #region Member Variables
    private bool _isTalking;

    private bool _isListening;

    private bool _isPaused;

    private CharController _charController;
    private ConversationActor _conversationActor;
    private RuleEngine _ruleEngine;
    private Coroutine _gazeReaction;
    private bool _InPlayerNode = false;

    private BehaviorState _currentState;
    /// <summary>
    /// The state already requested; Update and SetBehaviorState compare against it so a pending
    /// change is not restarted every frame.
    /// </summary>
    private BehaviorState _nextState;
    private Coroutine _changeBehavior;

    private BehaviourTreeOwner _treeOwner;

    public bool InPlayerNode
    {
        get { return _InPlayerNode; }
    }

    public bool BehaviorActive
    {
        get { return _treeOwner != null && _treeOwner.isActiveAndEnabled; }
    }

    public BehaviorState CurrentState
    {
        get { return _currentState; }
    }

    public int CurrentStateInt
    {
        get { return (int) _currentState; }
    }
    #endregion

    #region MonoBehavior
    IEnumerator InitBehaviourTree()
    {
        // Runs after ActivateBehavior enables the tree, so the first state event goes out only
        // once the tree reports it is running.
        yield return new WaitUntil(() => _treeOwner.isRunning);
        _treeOwner.SendEvent("UpdateState");
    }

    public void PauseBehavior(bool activate)
    {
        if (_treeOwner && _isPaused == activate)
        {
            if (_treeOwner.isPaused && activate != false)
            {
                _treeOwner.StartBehaviour();
            }
            else if (!_treeOwner.isPaused && !activate)
            {
                _treeOwner.PauseBehaviour();
            }
        }

        _isPaused = false == activate;
    }

    public void ActivateBehavior(bool activate)
    {
        if (_treeOwner)
        {
            if (_treeOwner.enabled != activate)
            {
                _treeOwner.enabled = activate;
            }

            if (activate)
            {
                StartCoroutine(InitBehaviourTree());
            }
        }
    }

    void OnEnable()
    {
        _treeOwner = this.GetComponent<BehaviourTreeOwner>();
        if (_treeOwner)
        {
            ActivateBehavior(true);
        }
    }

    void Awake()
    {
        MessageRouter messageRouter = gameObject.GetComponent<MessageRouter>();
        if (!messageRouter)
        {
            gameObject.AddComponent<MessageRouter>();
        }

        _charController = GetComponent<CharController>();
        _conversationActor = GetComponent<ConversationActor>();
        // Null when there is no ConversationActor; PerformLine and OnPlayerEnter check it before
        // use.
        _ruleEngine = !_conversationActor ? null : _conversationActor.RuleEngine;
    }

    #region FSM

    IEnumerator PerformBehaviorState(BehaviorState state, float delay)
    {
        yield return new WaitForSeconds(delay);
        // The state is stored only once the controller no longer reports IsBehaviorBusy, however
        // long after the delay that is.
        yield return new WaitUntil(() => !_charController.IsBehaviorBusy);
        _currentState = state;

        if (BehaviorActive)
        {
            _treeOwner.SendEvent("UpdateState");
        }
    }

    private void SetBehaviorState(BehaviorState state)
    {
        // Requesting the already pending state does nothing; a different request cancels the
        // pending coroutine, so only the latest request is applied.
        if (state != _nextState)
        {
            float delay = 0;
            if (_changeBehavior != null)
            {
                StopCoroutine(_changeBehavior);
            }

            _nextState = state;
            // Leaving Talking is held back 3 seconds: Talking to Attentive stores Attentive no
            // sooner than 3 s later, while Idle to Interacting waits only for the controller.
            if (_currentState == BehaviorState.Talking)
            {
                delay = 3.0f;
            }

            _changeBehavior = StartCoroutine(PerformBehaviorState(state, delay));
        }
    }

    void Update()
    {
        if (_isPaused)
        {
            return;
        }

        if (!_charController)
        {
            return;
        }

        // No new state is picked while the character moves, so a request made earlier keeps
        // running.
        if (_charController.IsMoving)
        {
            return;
        }

        // Priority is Talking, then Attentive (in a conversation), then Interacting (player in
        // this character's node), else Idle.
        BehaviorState nextState = BehaviorState.Idle;
        if (_charController.IsTalking)
        {
            nextState = BehaviorState.Talking;
        }
        else if (_charController.IsInConversation)
        {
            nextState = BehaviorState.Attentive;
        }
        else if (_InPlayerNode)
        {
            nextState = BehaviorState.Interacting;
        }

        if (nextState != _nextState)
        {
            SetBehaviorState(nextState);
        }
    }
    #endregion

    #endregion

    #region Actions

    bool ValidGazeReactionState()
    {
        // Gaze reactions only happen in Idle or Interacting and outside any conversation.
        return (CurrentState == BehaviorState.Idle || CurrentState == BehaviorState.Interacting)
               && !_charController.IsInConversation;
    }

    /// This coroutine handles characters moving into a state where the player is looking
    /// at them.
    public IEnumerator GazeReaction()
    {
        float[] waitingRange = new[] {5.0f, 10.0f};

        while (true)
        {
            if (ValidGazeReactionState())
            {
                float waitingTime = 0;
                // Each round draws a new threshold between 5 and 10 seconds.
                float reactionTime = Random.Range(waitingRange[0], waitingRange[1]);
                BehaviorState oldState = CurrentState;

                bool aborted = false;

                while (!aborted)
                {
                    waitingTime += Time.deltaTime;

                    bool timePassed = waitingTime > reactionTime;
                    // The line is tried on the first frame past the threshold; if the controller
                    // is busy on that frame it is skipped, and the round ends either way.
                    if (timePassed && !_charController.IsBehaviorBusy)
                    {
                        PerformLine("user_gaze_at");
                    }

                    // Leaving a valid state also ends the round; the outer loop starts a fresh
                    // round with a new threshold once the state is valid again.
                    if (!ValidGazeReactionState() || timePassed)
                    {
                        aborted = true;
                    }

                    yield return null;
                }
            }

            yield return null;
        }
    }
    #endregion



    #region EventHandlers

    public void PerformLine(string concept)
    {
        if (_ruleEngine && _conversationActor)
        {
            _ruleEngine.PerformLine(_conversationActor, concept);
        }
    }

    public void OnGazeEnter(DollyGazeEventData eventData)
    {
        // Stopping the old coroutine first keeps a single gaze timer per character.
        if (_gazeReaction != null)
        {
            StopCoroutine(_gazeReaction);
            _gazeReaction = null;
        }

        _gazeReaction = StartCoroutine(GazeReaction());
    }

    public void OnGazeExit(DollyGazeEventData eventData)
    {
        if (_gazeReaction != null)
        {
            StopCoroutine(_gazeReaction);
            _gazeReaction = null;
        }
        Syritro.Log.Info(Tag.Character, "Stopped looking at {0}", gameObject.name);
    }

    #endregion

    public IEnumerator PerformAcknowledge()
    {
        yield return new WaitUntil(() => !_charController.IsBehaviorBusy);
        PerformLine("user_acknowledgment");
    }

    public void OnPlayerEnter()
    {
        // These checks only log; the acknowledgment and the flag update still go ahead.
        if (!enabled)
        {
            Syritro.Log.Error(Tag.Character, "OnPlayerEnter called on disable character {0}", gameObject.name);
        }

        if (_isPaused)
        {
            Syritro.Log.Error(Tag.Character, "OnPlayerEnter called on paused behaviour {0}", gameObject.name);
        }

        // StartCoroutine needs an active GameObject, hence the activeInHierarchy check.
        if (_ruleEngine && gameObject.activeInHierarchy)
        {
            StartCoroutine(PerformAcknowledge());
        }

        _InPlayerNode = true;
    }

    public void OnPlayerExit()
    {
        _InPlayerNode = false;
    }
}
