/*
 * Preference asset holding a flag to skip the market intro, read and written through a property,
 * and a minimum editor version string.
 */
using Syritro;
using UnityEngine;

/// <summary>
/// Developer related user set preferences.
/// </summary>
[System.Serializable]
public class DeveloperPreferences : PrefScriptableObject
{
	[Preference]
	[SerializeField, Tooltip("Allows you to skip the market intro.")]
	private bool _skipMarketIntro;
	
	public bool SkipMarketIntro
	{
		get { return _skipMarketIntro; }
		set { _skipMarketIntro = value; }
	}

	[Preference, SerializeField] public string MinEditorVersion = "0.0.0f1";
}
