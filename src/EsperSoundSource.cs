using UnityEngine;
using Syritro;

public class EsperSoundSource : MonoBehaviour
{
	private const float Octave = 1200;
	private const string AudioEsperPitchParamName = "EsperPitch";

	public string[] SoundEvents;
	public float StartTime;
	public float EndTime;

	private uint _currentPlayingID;
	private float _lastTime;
	private float _lastTimeScale;

	public float CurrentAnim = -1;

	private void SoundStarted(object in_cookie, AkCallbackType in_type, object in_info)
	{
	}

	public void UpdateTime(float time, float timeScale)
	{
		// A CurrentAnim value of -1 means no sound. Any other value, rounded to the nearest whole
		// number, is the index into SoundEvents.
		int animIndex = Mathf.RoundToInt(this.CurrentAnim);
		// A new sound starts only while time is moving forward, measured against the previous
		// frame.
		if (animIndex != -1 && _currentPlayingID == 0 && timeScale != 0 && _lastTime < time)
		{
			_currentPlayingID = AkSoundEngine.PostEvent(SoundEvents[animIndex], gameObject, (uint)AkCallbackType.AK_Duration, SoundStarted, null);
		}

		if (_currentPlayingID != 0)
		{
			// If we are playing and we should stop, or are way past the end.
			if (animIndex == -1 || timeScale <= 0 || time > this.EndTime || time < this.StartTime)
			{
				AkSoundEngine.StopPlayingID(_currentPlayingID);
				_currentPlayingID = 0;
			}
		}

		// When resuming forward after pause or rewind, the sound seeks to the matching fraction of
		// its window; for example, time 15 in a 10 to 20 window seeks to 0.5.
		if (_currentPlayingID != 0 && _lastTimeScale <= 0 && timeScale > 0 && time >= StartTime && time < EndTime)
		{
			AkSoundEngine.SeekOnEvent(SoundEvents[animIndex], gameObject, (time - StartTime) / (EndTime - StartTime), false, _currentPlayingID);
		}
		
		if (_currentPlayingID != 0)
		{
			// Converts speed to cents: 0.5 gives -1200, one octave down, and 1 gives 0. A time
			// scale of 0 never reaches this line, because a paused sound has already been stopped
			// above.
			float pitchAdjustment = Mathf.Log(Mathf.Abs(timeScale), 2f) * Octave;
			AkSoundEngine.SetRTPCValue(AudioEsperPitchParamName, pitchAdjustment);
		}

		_lastTime = time;
		_lastTimeScale = timeScale;

	}
}
