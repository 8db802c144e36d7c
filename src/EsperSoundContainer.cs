/*
 * Passes one time and time scale to each entry of SoundSources, in order.
 */
using UnityEngine;

public class EsperSoundContainer : MonoBehaviour
{
	public EsperSoundSource[] SoundSources;

	public void UpdateTime(float time, float timeScale)
	{
		foreach (var soundSource in SoundSources)
		{
			soundSource.UpdateTime(time, timeScale);
		}
	}

}
