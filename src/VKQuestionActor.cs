/*
 * Implements the actor interface for the questioning character, with many members empty or
 * returning fixed values. Entering a conversation waits for the app if needed, then makes this
 * actor's conversation tool current; exiting removes it. PlayDialogAnim starts a coroutine that
 * flags any earlier animation as cancelled and plays the named line on the character, then waits
 * for its callback. If the name is empty or no line is found, it waits one second instead. It then
 * passes onComplete whether the task ended uncancelled.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Syritro;
using UnityEngine;

public class VKQuestionActor : MonoBehaviour, IActor
{
    /// <summary>
    /// Fixed context; assignments are ignored.
    /// </summary>
    public string ConversationContext { get => "VK_Test"; set { } }

    public CharController CharController;

    [SerializeField] private ConversationTool _conversationTool;
    public ConversationTool ConversationTool { get => _conversationTool; set => _conversationTool = value; }

	public bool InConversation
	{
		get;
		private set;
	}

	public ConversationVoiceRecognizer VoiceRecognizer => null;

	public void AddTransientUserInputs(string choiceId)
    {
        // NO key phrase available for auto nothing
    }

	public void EnterConversation(bool performConceptEnterConvo)
	{
		StartCoroutine(EnterConversationRoutine());
	}
	
	private IEnumerator EnterConversationRoutine()
	{
		// Further enters stop here once InConversation is set.
		if (InConversation)
			yield break;
		
		if (App.Instance == null)
			yield return StartCoroutine(App.IsReady());
        
		// Set the tool state
		_conversationTool.Actor = this;
		_conversationTool.SetAsCurrentTool();
		
		InConversation = true;
	}
	
	public void ExitConversation()
	{
		if (!InConversation) return;
		
		_conversationTool.RemoveTool();
		InConversation = false;
	}

	public void EnableActiveListening()
	{
	}

	public void DisableActiveListening()
	{
	}

	public ActorDataProvider GetDataProvider()
	{
		return null;
	}

	public bool OnUserKeyword(UserChoice userChoice)
	{
		return true;
	}

	public void PerformLine(string concept)
	{
		
	}
    
    AnimTask _curDialogAnim;
    
    public void PlayDialogAnim(string animName, Action<bool> onComplete)
    {
        PlayDialogAnim(animName, onComplete, false);
    }
	
	public void PlayDialogAnim(string animName, Action<bool> onComplete, bool disableController)
    {
        StartCoroutine(PlayDialogAnimRoutine(animName, onComplete));
    }
    
    class AnimTask
    {
        public bool Complete, Cancelled = false;
    }
    
    public void PlayDialogAnim(DialogAnimSpec dialogSpec)
    {
        PlayDialogAnim(dialogSpec.AnimName, dialogSpec.OnComplete, dialogSpec.DisableController);
    }

    IEnumerator PlayDialogAnimRoutine(string animName, Action<bool> onComplete)
    {
        AnimTask thisAnim = new AnimTask();
        // Only flags the earlier task for its own completion report; its coroutine keeps running.
        if (_curDialogAnim != null)
        {
            // Stop what we're currently playing
            _curDialogAnim.Cancelled = true;
        }
        _curDialogAnim = thisAnim;
        bool animFound = false;
        if (!String.IsNullOrEmpty(animName))
        {
            // The callback's aborted value becomes the task's cancelled flag, replacing any
            // earlier cancel.
            animFound = CharController.PlayConversationLine(animName, delegate(bool aborted) {
                thisAnim.Complete = true;
                thisAnim.Cancelled = aborted;
            });
        }
        if (animFound)
        {
            // Wait for it to finish
            while (!thisAnim.Complete)
            {
                // Polls each frame until the character's callback marks the task complete.
                yield return null;
            }
        } else {
            // Just sleep for one sec each
            yield return new WaitForSeconds(1.0f);
        }

        if (onComplete != null)
        {
            onComplete(!thisAnim.Cancelled);
        }
        // Clears the current task only if no newer animation has replaced it.
        if (_curDialogAnim == thisAnim)
        {
            _curDialogAnim = null;
        }
    }
	
	public void SetVisibleUserInputs(List<UserChoice> choices, bool clearPrevious)
	{
	}
	
	public void ShowDialogText(string s)
	{
	}
	
	void IActor.SendMessage(string message)
	{
		// Forwards the interface's SendMessage to the MonoBehaviour method of the same name.
		base.SendMessage(message);
	}
}
