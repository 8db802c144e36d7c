/*
 * Tracks which sound sources are active at a timeline time, where a source is active when its
 * matching SoundTimes interval strictly contains that time, and calls OnChanged when that set
 * changes.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class EsperSoundSources : MonoBehaviour
{
	[Serializable]
	public class SoundTime
	{
		public double start, stop;
	}

	public Action OnChanged;
	public Transform[] SoundSources;
	public SoundTime[] SoundTimes;

	private List<Transform> _currentPlayingSources = new List<Transform>();
	public List<Transform> CurrentSoundSources
	{
		get { return _currentPlayingSources; }
	}

	public void UpdateTime(float time)
	{
		bool soundChanged = false;
		List<Transform> currentPlayingSources = new List<Transform>();

		// SoundTimes is indexed alongside SoundSources, so it needs at least as many entries.
		for (int i = 0; i < SoundSources.Length; ++i)
		{
			if (SoundTimes[i].start < time && SoundTimes[i].stop > time)
			{
				Transform source = SoundSources[i];
				currentPlayingSources.Add(SoundSources[i]);
				if (!_currentPlayingSources.Contains(source))
				{
					soundChanged = true;
				}
			}
		}

		// Catches removals: going from {A, B} to {A} adds no new source, but the count falls.
		soundChanged |= _currentPlayingSources.Count != currentPlayingSources.Count;
		_currentPlayingSources = currentPlayingSources;

		if (soundChanged && OnChanged != null)
		{
			OnChanged();
		}
	}
}
