/// <summary>
/// How the player reacted to a response: a click in the trigger range, a click outside it, or no
/// click at all.
/// </summary>
public enum VKTriggerReactionType
{
    Success,
    FailureClick,
    FailureNoClick
}
