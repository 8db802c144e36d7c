using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The conversation actor that CharacterTest puts on the character it shows: it keeps whether the
/// bench has put it in a conversation and hands on the voice recognizer the bench gives it.
/// </summary>
public class TestConvActor : MonoBehaviour, IActor
{
    public ConversationVoiceRecognizer VoiceRecognizer { get; set; }
    public bool InConversation { get; private set; }
    public string ConversationContext { get; set; }

    public void EnterConversation(bool performConcept)
    {
        InConversation = true;
    }

    public void ExitConversation()
    {
        InConversation = false;
    }

    public bool OnUserKeyword(UserChoice userChoice)
    {
        return false;
    }

    public ActorDataProvider GetDataProvider()
    {
        return null;
    }

    public void PlayDialogAnim(DialogAnimSpec dialogSpec)
    {
    }

    public void SetVisibleUserInputs(List<UserChoice> userOptions, bool clearPrevious)
    {
    }

    void IActor.SendMessage(string message)
    {
        SendMessage(message);
    }
}
