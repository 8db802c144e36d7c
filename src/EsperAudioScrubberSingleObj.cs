/*
 * Single-target form of the Esper audio scrubber, driving one Wwise event on ObjectToPostTo. The
 * first start posts "play_" + wwiseEvent, and later starts and stops resume or pause it. A change
 * of playback direction seeks it to the mirrored position. One playing ID and one direction flag
 * persist for the life of the component.
 */
using UnityEngine;

public class EsperAudioScrubberSingleObj : MonoBehaviour
{
    int playbackPos;
    /// <summary>
    /// This scrubber's own playing ID.
    /// </summary>
    uint playingID;
    public string wwiseEvent;
    public GameObject ObjectToPostTo;

    bool playingFoward = true;

    public int maxTimeInMS;


    public void StartPlayback()
    {
        // playingID starts at 0. AK_Fail is taken as no instance to resume, so a new one is posted
        // with position queries enabled.
        AKRESULT positionResult = AkSoundEngine.GetSourcePlayPosition(playingID, out playbackPos);
        if (positionResult == AKRESULT.AK_Fail)
        {
            playingID = AkSoundEngine.PostEvent("play_" + wwiseEvent, ObjectToPostTo, (uint)AkCallbackType.AK_EnableGetSourcePlayPosition);
        }
        else
            AkSoundEngine.PostEvent("resume_" + wwiseEvent, ObjectToPostTo);

    }

    public void StopPlayback()
    {
        AkSoundEngine.PostEvent("pause_" + wwiseEvent, ObjectToPostTo);
    }

    public void PlaybackChangedSingleObj(float lastSpeed, float playbackdir)
    {
        // The UI feedback sound goes to this object, not to ObjectToPostTo, and the RTPC below is
        // set globally.
        AkSoundEngine.PostEvent("play_sx_ui_esper_playback", gameObject);
        AkSoundEngine.SetRTPCValue("Esper_Seq_Playback", playbackdir);
        AkSoundEngine.GetSourcePlayPosition(playingID, out playbackPos);
        // A seek happens only when the direction flips; a direction of 0 changes nothing.
        if (playbackdir > 0)
        {
            if (!playingFoward)
            {
                AkSoundEngine.SeekOnEvent("play_" + wwiseEvent, ObjectToPostTo, ScrubPlayback(playbackPos), false, playingID);
                playingFoward = true;
            }
        }
        else if (playbackdir < 0)
        {
            if (playingFoward)
            {
                AkSoundEngine.SeekOnEvent("play_" + wwiseEvent, ObjectToPostTo, ScrubPlayback(playbackPos), false, playingID);
                playingFoward = false;
            }
        }

    }

    float ScrubPlayback(int Pos)
    {
        // For example, maxTimeInMS 8000 and Pos 2000 give 0.75.
        return ((float)maxTimeInMS - (float)Pos) / (float)maxTimeInMS;
    }
}
