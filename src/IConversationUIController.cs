/// <summary>
/// A tool that shows the conversation choices of an actor.
/// </summary>
public interface IConversationUIController
{
}
