using UnityEngine;

/// <summary>
/// Single-event version of EsperAudioScrubber, posting to ObjectToPostTo.
/// </summary>
public class EsperAudioScrubberSingleObj : MonoBehaviour
{
    int playbackPos;
    /// <summary>
    /// This scrubber's own playing ID.
    /// </summary>
    uint eventID;
    public string wwiseEvent;
    public GameObject ObjectToPostTo;

    bool playingFoward = true;

    public int maxTimeInMS;


    public void StartPlayback()
    {
        AKRESULT soundsourceevents = AkSoundEngine.GetSourcePlayPosition(eventID, out playbackPos);
        // AK_Fail means there is no live playing ID yet, so the event is posted with position
        // tracking enabled; otherwise it is resumed.
        if (soundsourceevents == AKRESULT.AK_Fail)
        {
            eventID = AkSoundEngine.PostEvent("play_" + wwiseEvent, ObjectToPostTo, (uint)AkCallbackType.AK_EnableGetSourcePlayPosition);
        }
        else
            AkSoundEngine.PostEvent("resume_" + wwiseEvent, ObjectToPostTo);

    }

    public void StopPlayback()
    {
        AkSoundEngine.PostEvent("pause_" + wwiseEvent, ObjectToPostTo);
    }

    public void PlaybackChangedSingleObj(float unknown, float playbackdir)
    {
        AkSoundEngine.PostEvent("play_sx_ui_esper_playback", gameObject);
        AkSoundEngine.SetRTPCValue("Esper_Seq_Playback", playbackdir);
        AkSoundEngine.GetSourcePlayPosition(eventID, out playbackPos);
        // Seeks only when the direction flips.
        if (playbackdir > 0)
        {
            if (!playingFoward)
            {
                AkSoundEngine.SeekOnEvent("play_" + wwiseEvent, ObjectToPostTo, ScrubPlayback(playbackPos), false, eventID);
                playingFoward = true;
            }
        }
        else if (playbackdir < 0)
        {
            if (playingFoward)
            {
                AkSoundEngine.SeekOnEvent("play_" + wwiseEvent, ObjectToPostTo, ScrubPlayback(playbackPos), false, eventID);
                playingFoward = false;
            }
        }

    }

    /// <summary>
    /// Example: with maxTimeInMS of 10000 and a position of 2500, the result is 0.75; maxTimeInMS
    /// must be above 0.
    /// </summary>
    float ScrubPlayback(int Pos)
    {
        var newPos = (float)((float)maxTimeInMS - (float)Pos) / (float)maxTimeInMS;
        return newPos;
    }
}
