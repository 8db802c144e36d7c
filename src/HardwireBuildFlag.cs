/// <summary>
/// A build preference of BuildPreferences.
/// </summary>
public enum HardwireBuildFlag
{
    None
}
