/*
 * Player tool used during a conversation. It spawns the conversation controller visual, forwards
 * touch, click and app-button input to that visual and to the actor UI, and relays the actor's
 * voice-recognizer listening status to both. Actor must be assigned before the tool is enabled.
 * SetDialogUi stores the latest options so they can be reapplied once the base enable routine has
 * finished.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using Syritro;

public class ConversationTool : PlayerTool, IConversationUIController
{
    [SerializeField]
    private ConversationActorUI _conversationUi;

    [SerializeField]
    private ConversationControllerVisual _controllerVisualPrefab;

    /// <summary>
    /// The active controller visual.
    /// </summary>
    private ConversationControllerVisual _controllerVisualInstance;

    /// <summary>
    /// The actor who initiated the conversation with this tool.
    /// </summary>
    public IActor Actor;

    /// <summary>
    /// The responses the player can currently choose in this conversation.
    /// </summary>
    private List<UserChoice> _options;

    public ConversationActorUI ConversationUi { get { return _conversationUi; } }

    protected override void OnEnable()
    {
        base.OnEnable();

        // Without an actor, the tool logs a warning and neither wires the visual nor subscribes to
        // voice status.
        if (Actor == null)
        {
            Log.Warn(Tag.VK, "Actor is not set in the conversation tool.");
            return;
        }

        _controllerVisualInstance.Actor = Actor;

        if (Actor != null && Actor.VoiceRecognizer != null)
        {
            // Paired with the unsubscription in OnDisable, so the handler runs only while the tool
            // is enabled.
            Actor.VoiceRecognizer.OnListeningStatusChanged += OnVoiceRecListening;
        }
    }

    protected override void OnDisable()
    {
        if (Actor != null && Actor.VoiceRecognizer != null)
        {
            Actor.VoiceRecognizer.OnListeningStatusChanged -= OnVoiceRecListening;
        }

        base.OnDisable();
    }

    private void OnVoiceRecListening(bool isListening)
    {
        if (_conversationUi != null)
        {
            _conversationUi.OnVoiceRecListening(isListening);
        }

        if (_controllerVisualInstance)
        {
            _controllerVisualInstance.OnVoiceRecListening(isListening);
        }
    }

    /// <summary>
    /// Looks up the choice mapped to the touched button, updates the visual's highlight from the
    /// base touch and press flags, and informs the UI. The event is consumed only when a visual
    /// exists.
    /// </summary>
    protected override void HandleTouch(PlayerTool.ButtonType button, DollyPointerEventData eventData)
    {
        if (_controllerVisualInstance)
        {
            UserChoice userChoice = _controllerVisualInstance.GetUserChoice(button);

            _controllerVisualInstance.OnTouch(button, _isTouching, _isPressing);
            if (_conversationUi != null)
            {
                _conversationUi.OnTouch(userChoice, _isTouching);
            }
            eventData.Use();
        }
    }

    protected override void HandleClick(PlayerTool.ButtonType button, DollyPointerEventData eventData)
    {
        if (_controllerVisualInstance)
        {            
            _controllerVisualInstance.OnClick(button);
            if (_conversationUi != null)
            {
                _conversationUi.OnClick(button);
            }
            eventData.Use();
        }
    }

    /// <summary>
    /// Input is forwarded without consuming the event, and the base handling still runs afterwards.
    /// </summary>
    public override void OnAppButtonClick(DollyPointerEventData eventData)
    {
        if (_controllerVisualInstance)
        {
            _controllerVisualInstance.OnClick(ButtonType.App);
            if (_conversationUi != null)
            {
                _conversationUi.OnClick(ButtonType.App);
            }
        }
        base.OnAppButtonClick(eventData);
    }

    protected override DollyGvrLaserPointer CreateLaserInstance()
    {
        DollyGvrLaserPointer laserInstance = base.CreateLaserInstance();
        // Both distances are zero, so this tool's laser does not reach into the scene.
        laserInstance.LaserVisual.maxLaserDistance = 0;
        laserInstance.maxPointerDistance = 0;
        return laserInstance;
    }

    protected override GvrControllerVisual CreateControllerInstance()
    {
        // Keeps the concrete type so the tool can call the conversation-specific methods on the
        // visual.
        _controllerVisualInstance = Instantiate(_controllerVisualPrefab);
        return _controllerVisualInstance;
    }

    protected override IEnumerator OnEnableRoutine()
    {
        yield return StartCoroutine(base.OnEnableRoutine());
        // Options may arrive before the visual exists; they are reapplied once the base enable
        // routine has completed.
        if (_options != null)
        {
            SetDialogUi(_options);
        }
    }

    public void SetDialogUi(List<UserChoice> options)
    {
        // Options are stored even when there is no visual, so OnEnableRoutine can apply them
        // later.
        _options = options;
        if (_controllerVisualInstance)
        {
            _controllerVisualInstance.SetDialogUI(options);
        }
    }
}
