using System;
using UnityEngine;

/// <summary>
/// Non-generic (which cannot be serialized) base for unity asset proxies
/// </summary>
public abstract class AssetStub : ScriptableObject {
	/// <summary>
	/// Use to determine if the Id is set before calling stub behavior
	/// </summary>
	[SerializeField]
	public bool HasId;
	/// <summary>
	/// The file name of the asset bundle to access
	/// </summary>
	[SerializeField]
	public string AssetId;

	/// <summary>
	/// Format for local resources directory, appended to the WorkingDirectory
	/// </summary>
	protected const string RuntimeResourceAssetPathFormat = "Stubs/{0}";
	/// <summary>
	/// Format for the AssetBundle streaming assets paths
	/// </summary>
	protected const string RuntimeStreamingAssetPathFormat = "{0}/Stubs";

	/// <summary>
	/// The result is rebuilt on every access; for example, "&lt;streamingAssetsPath&gt;/Stubs".
	/// </summary>
	public string AssetBundleDir { get {
			return string.Format(RuntimeStreamingAssetPathFormat, Application.streamingAssetsPath);
		} }

	/// <summary>
	/// Subclasses override this to report the concrete asset type for loaders that only see the
	/// non-generic base.
	/// </summary>
	public virtual Type GetAssetType() { return typeof (UnityEngine.Object); }

}
