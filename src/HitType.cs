/// <summary>
/// The visual a gun hit shows where it lands.
/// </summary>
public enum HitType
{
    Default,
    None,
    Flesh
}
