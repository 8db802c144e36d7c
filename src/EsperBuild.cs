/*
 * Drives a PlayableDirector by time set from outside rather than by playback. PlayLength is the
 * director's duration, or 0 when no director is set. UpdateTime places the director at the given
 * time, clamped to that duration, evaluates it, and passes the unclamped time to the sound source
 * when one is assigned.
 */
using UnityEngine;
using UnityEngine.Playables;


public class EsperBuild : EsperBuildContainer
{

    public PlayableDirector Director;
    public EsperSoundSources SndSource;
    
    public override float PlayLength
    {
        get { return !Director ? 0 : (float) Director.duration; }
    }

    public override void StopEsper()
    {

    }

    public override void StartEsper()
    {

    }

    public override void UpdateTime(float time, float timeScale)
    {
        // Example: with a duration of 10, a time of 12 sets the director to 10.
        Director.time = Mathf.Min(time, (float)Director.duration);
        Director.Evaluate();

        if (SndSource)
        {
            SndSource.UpdateTime(time);
        }
    }
}
