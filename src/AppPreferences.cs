using System.Collections.Generic;
using Syritro;
using UnityEngine;

/// <summary>
/// PrefScriptableObject: An example runtime-loaded preferences
/// </summary>
public class AppPreferences : PrefScriptableObject {

	/// <summary>
	/// The prefab of the app
	/// </summary>
	[Preference, Tooltip("The Application prefab")]
	public Syritro.App AppPrefab;

	/// <summary>
	/// Whether to clean out unused memory during scene transitions
	/// </summary>
	[Preference, Tooltip("Whether to cleanout memory during scene loads")]
	public bool ClearMemoryOnSceneTransitions;

	/// <summary>
	/// The tags that should be globally enabled (WIP)
	/// </summary>
	[Preference, Tooltip("List of log tags to enable")]
	public List<string> LogTags;

	/// <summary>
	/// The level to always log, regardless of tags
	/// </summary>
	[Preference, Tooltip("Level and above that should always log regardless of tag")]
	public Syritro.Log.Level LogLevel = Log.Level.Debug;

	/// <summary>
	/// The scene to load after the app is done instansiating/loading things
	/// </summary>
	[Preference, Tooltip("Scene to drop into after startup")]
	public string MainScene = "MainMenu";

	/// <summary>
	/// The UI scene name to load to loader between loading large scenes
	/// </summary>
	[Preference, Tooltip("A low-memory scene to load between large scenes")]
	public string LoadScene = "LoadScreen";

	/// <summary>
	/// The space in meters to track player movement and shift the world around,
	/// to reduce floating point error.
	/// </summary>
	[Preference, Tooltip("Player tracking bounds in meters")]
	public float PlayerBounds = 0.25f;
}
