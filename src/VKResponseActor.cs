/*
 * Conversation actor with a fixed context. Entering a conversation waits for the app to be ready,
 * then makes the linked ConversationTool current with this actor. Any chosen user keyword advances
 * the VKEngine to its next question. Dialog animations run as coroutines in which a newer request
 * marks the one before it as cancelled. Several IActor members are empty, return null or throw.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Syritro;
using UnityEngine;

public class VKResponseActor : MonoBehaviour, IActor
{
    [SerializeField] private VKEngine _vkEngine;

    public CharController CharController;

    [SerializeField] private ConversationTool _conversationTool;

    public string ConversationContext
    {
        // The context is always this constant, and the setter discards whatever is assigned.
        get { return "VK_Test"; }
        set { }
    }

    public bool InConversation { get; private set; }

    public ConversationVoiceRecognizer VoiceRecognizer
    {
        get { return _vkEngine.VoiceRecognizer; }
    }

    public VKEngine VKEngine
    {
        get { return _vkEngine; }
        set { _vkEngine = value; }
    }

    public ConversationTool ConversationTool
    {
        get { return _conversationTool; }
        set { _conversationTool = value; }
    }

    public void AddTransientUserInputs(string choiceId)
    {
    }

    public void EnterConversation(bool performConceptEnterConvo)
    {
        // The flag is ignored, and the work runs in a coroutine so that it can wait for the app.
        StartCoroutine(EnterConversationRoutine());
    }

    private IEnumerator EnterConversationRoutine()
    {
        // Repeated calls made while already in a conversation do nothing.
        if (InConversation)
        {
            yield break;
        }

        if (App.Instance == null)
        {
            yield return StartCoroutine(App.IsReady());
        }

        // The actor is assigned before SetAsCurrentTool, so the tool already knows which actor it
        // serves when it becomes current.
        _conversationTool.Actor = this;
        _conversationTool.SetAsCurrentTool();
        InConversation = true;
    }

    public void ExitConversation()
    {
        if (!InConversation)
        {
            return;
        }

        _conversationTool.RemoveTool();
        InConversation = false;
    }

    public void EnableActiveListening()
    {
        throw new NotImplementedException();
    }

    public void DisableActiveListening()
    {
        throw new NotImplementedException();
    }

    public ActorDataProvider GetDataProvider()
    {
        return null;
    }

    public bool OnUserKeyword(UserChoice userChoice)
    {
        // The choice key is passed on, but PerformLine ignores it, and the keyword is always
        // reported as handled.
        PerformLine(userChoice.Key);
        return true;
    }

    public void PerformLine(string vkTopic)
    {
        _vkEngine.NextQuestion();
    }

    public void PlayDialogAnim(string animName, Action<bool> onComplete)
    {
        PlayDialogAnim(animName, onComplete, false);
    }

    public void PlayDialogAnim(string animName, Action<bool> onComplete, bool disableController)
    {
        // The disableController flag is not passed on to the routine.
        StartCoroutine(PlayDialogAnimRoutine(animName, onComplete));
    }

    public void PlayDialogAnim(DialogAnimSpec dialogSpec)
    {
        PlayDialogAnim(dialogSpec.AnimName, dialogSpec.OnComplete, dialogSpec.DisableController);
    }

    /// <summary>
    /// This state is shared by the routine and the animation callback. Cancelled can be set either
    /// by a newer routine or by an aborted callback.
    /// </summary>
    private class AnimTask
    {
        public bool Complete;
        public bool Cancelled;
    }

    private AnimTask _curDialogAnim;

    private IEnumerator PlayDialogAnimRoutine(string animName, Action<bool> onComplete)
    {
        AnimTask thisAnim = new AnimTask();
        // Starting a new animation marks the running one as cancelled, so its onComplete will
        // report false.
        if (_curDialogAnim != null)
        {
            _curDialogAnim.Cancelled = true;
        }

        _curDialogAnim = thisAnim;

        bool animFound = false;
        if (!string.IsNullOrEmpty(animName))
        {
            // PlayConversationLine returns whether the animation exists. Its callback sets
            // Complete and ORs in the aborted flag.
            animFound = CharController.PlayConversationLine(animName, delegate(bool aborted)
            {
                thisAnim.Complete = true;
                thisAnim.Cancelled |= aborted;
            });
        }

        if (animFound)
        {
            // Polls once per frame until the callback has run.
            while (!thisAnim.Complete)
            {
                yield return null;
            }
        }
        else
        {
            // With no name or no matching animation, a fixed one-second wait stands in for the
            // line.
            yield return new WaitForSeconds(1f);
        }

        if (onComplete != null)
        {
            // Reports true only when the animation was neither aborted nor replaced.
            onComplete(!thisAnim.Cancelled);
        }

        // The field is cleared only if no newer animation has replaced this one.
        if (_curDialogAnim == thisAnim)
        {
            _curDialogAnim = null;
        }
    }

    public void SetVisibleUserInputs(List<UserChoice> choices, bool clearPrevious)
    {
        // clearPrevious is ignored, and the choices are handed to the tool as given.
        _conversationTool.SetDialogUi(choices);
    }

    public void ShowDialogText(string s)
    {
        throw new NotImplementedException();
    }

    void IActor.SendMessage(string message)
    {
        // Forwards to MonoBehaviour.SendMessage, which calls the method of that name on this
        // GameObject's components.
        SendMessage(message);
    }
}
