using Syritro;
using UnityEngine;

/// <summary>
/// Build related user set preferences that help enable/disable certain build types and options.
/// </summary>
public class BuildPreferences : PrefScriptableObject
{
	[Preference]
	public HardwireBuildFlag HardwireBuildFlag;
	
	[Preference]
	public HardwireBuildType HardwireBuildType;
	
	[Preference]
	public HardwireSettings HardwireSettings;

	[Preference]
	public HardwireSettingsOverrideFlag HardwireSettingsOverrideFlag;

	[Preference]
	public AssetStubLoadBehavior AssetStubBehavior;
	
	[Preference]
	public BuildAssetStubBundlePref UpdateAssetStubBundles;

	[Preference]
	public AssetStubBundlePref SyncAssetStubBundles;
}
