/// <summary>
/// What the subject of an interrogation test really is.
/// </summary>
public enum VKCharacterType
{
    Human,
    Replicant
}
