using System.Collections.Generic;

/// <summary>
/// A speaker that the rule engine and the conversation tool drive: ConversationActor,
/// OmnipresentActor and the interrogation test's two actors.
/// </summary>
public interface IActor
{
    bool InConversation { get; }
    string ConversationContext { get; set; }
    ConversationVoiceRecognizer VoiceRecognizer { get; }
    void EnterConversation(bool performConcept);
    void ExitConversation();
    bool OnUserKeyword(UserChoice userChoice);
    ActorDataProvider GetDataProvider();
    void PlayDialogAnim(DialogAnimSpec dialogSpec);
    void SetVisibleUserInputs(List<UserChoice> userOptions, bool clearPrevious);
    void SendMessage(string message);
}
