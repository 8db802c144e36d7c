/*
 * Preference asset with a one-attempt-per-response option, five audio event names and an attempt
 * cooldown that is hidden in the inspector.
 */
using Syritro;
using UnityEngine;

public class VKPreferences : PrefScriptableObject
{
	public bool OneAttemptPerResponse;

	public string ScribbleAudioEventName;
	public string AttemptAudioEventName;
	public string StartRangeAudioEventName;
	public string EndRangeAudioEventName;
	public string FailedClickAudioEventName;
	
	[HideInInspector]
	public float AttemptCooldown;
}
