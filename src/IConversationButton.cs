/// <summary>
/// A controller button that shows a conversation choice.
/// </summary>
public interface IConversationButton
{
    void SetText(string text);
}
