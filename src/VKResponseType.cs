/// <summary>
/// The kind of answer a response gives away.
/// </summary>
public enum VKResponseType
{
    Human,
    Replicant
}
