/// <summary>
/// One queued question of a test with the response the subject gives to it.
/// </summary>
public struct VKQuestionResponse
{
    public string QuestionKey;
    public VKResponse Response;
    public VKResponseType ResponseType;
}
