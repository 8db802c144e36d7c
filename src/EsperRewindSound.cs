/*
 * Posts the rewind sound's play event when speed turns negative from exactly zero, and its stop
 * event when a negative speed becomes zero or positive.
 */
using UnityEngine;

[RequireComponent(typeof(AkGameObj))]
public class EsperRewindSound : MonoBehaviour
{
	[SerializeField]
	private string _playRewindSoundEventName;

	[SerializeField]
	private string _stopRewindSoundEventName;

	public void OnSpeedChanged(float lastSpeed, float newSpeed)
	{
		if(newSpeed < 0.0f && lastSpeed == 0.0f)
		{
			AkSoundEngine.PostEvent(_playRewindSoundEventName, gameObject);
		}
		else if(newSpeed >= 0.0f && lastSpeed < 0.0f)
		{
			AkSoundEngine.PostEvent(_stopRewindSoundEventName, gameObject);
		}
	}
}
