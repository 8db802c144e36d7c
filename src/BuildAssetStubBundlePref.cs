/// <summary>
/// A build preference of BuildPreferences.
/// </summary>
public enum BuildAssetStubBundlePref
{
    None
}
