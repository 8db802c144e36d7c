/*
 * Plays and scrubs one Wwise event per Esper sound source, kept in step with the EsperScrubberDvr
 * on the same object. When the scrubber raises Loaded, the source transforms are taken from its
 * current Esper container. StartPlayback posts a "play_" event or a "resume_" event per source,
 * and StopPlayback pauses them. PlaybackChanged seeks each source when the playback direction
 * flips. wwiseEvent, playingIDs, playingFoward and SoundSources share one index, so the
 * container's sources must not outnumber the event names.
 */
using UnityEngine;

public class EsperAudioScrubber : MonoBehaviour
{
    /// <summary>
    /// The sound length, used to turn a position in milliseconds into a fraction.
    /// </summary>
    public int maxTimeInMS;

    /// <summary>
    /// Shared scratch value: every GetSourcePlayPosition call overwrites it, one source at a time
    /// inside the loops.
    /// </summary>
    private int playbackPos;
    /// <summary>
    /// This scrubber's own playing IDs, one per sound source.
    /// </summary>
    uint[] playingIDs;
    public string[] wwiseEvent;

    /// <summary>
    /// One direction flag per source, all set to true in Start. A seek is issued only when a
    /// source's flag disagrees with the new direction.
    /// </summary>
    bool[] playingFoward;

    EsperScrubberDvr _EsperScrubber;
    Transform[] SoundSources;

    void Awake()
    {
        _EsperScrubber = GetComponent<EsperScrubberDvr>();
    }

    void Start()
    {
        playingIDs = new uint[wwiseEvent.Length];
        playingFoward = new bool[wwiseEvent.Length];
        for (int i = 0; i < playingFoward.Length; i++)
        {
            playingFoward[i] = true;
        }
    }

    void OnEnable()
    {
       // _EsperScrubber is fetched in Awake, which runs before OnEnable. Pairing the subscribe
       // here with the unsubscribe in OnDisable keeps exactly one handler attached while enabled.
       _EsperScrubber.Loaded += OnEsperLoaded;
    }
    void OnDisable()
    {
        _EsperScrubber.Loaded -= OnEsperLoaded;
    }

    void OnEsperLoaded()
    {      
        // Replaces the source list on every load. Until the first Loaded event, SoundSources is
        // null and all playback methods do nothing.
        SoundSources = _EsperScrubber.CurrentEsperContainer.gameObject.GetComponent<EsperSoundSources>().SoundSources;
    }

    public void StartPlayback()
    {
        if (SoundSources != null)
        {
            for (int i = 0; i < SoundSources.Length; i++)
            {

                // On the first call the stored ID is still 0 from array creation. AK_Fail is taken
                // to mean there is no instance to resume. A new play event is then posted with the
                // callback flag that enables later position queries.
                AKRESULT positionResult = AkSoundEngine.GetSourcePlayPosition(playingIDs[i], out playbackPos);
                if (positionResult == AKRESULT.AK_Fail)
                {
                    playingIDs[i] = AkSoundEngine.PostEvent("play_" + wwiseEvent[i], SoundSources[i].gameObject, (uint)AkCallbackType.AK_EnableGetSourcePlayPosition);
                }
                else
                    AkSoundEngine.PostEvent("resume_" + wwiseEvent[i], SoundSources[i].gameObject);

            }
        }
    }

    public void StopPlayback()
    {
        if (SoundSources != null)
        {
            // Only the first source's position is recorded into playbackPos before everything is
            // paused.
            AkSoundEngine.GetSourcePlayPosition(playingIDs[0], out playbackPos);
            for (int i = 0; i < SoundSources.Length; i++)
            {
                AkSoundEngine.PostEvent("pause_" + wwiseEvent[i], SoundSources[i].gameObject);
            }
        }
    }

    public void PlaybackChanged(float lastSpeed, float playbackdir)
    {
        if (SoundSources != null)
        {

            AkSoundEngine.PostEvent("play_sx_ui_esper_playback", gameObject);
            // This RTPC is set globally and carries the signed direction value.
            AkSoundEngine.SetRTPCValue("Esper_Seq_Playback", playbackdir);

            for (int i = 0; i < SoundSources.Length; i++)
            {
                AkSoundEngine.GetSourcePlayPosition(playingIDs[i], out playbackPos);
                // A direction of exactly 0 leaves every source untouched.
                if (playbackdir > 0)
                {
                    if (!playingFoward[i])
                    {
                        // Seeks to the mirrored fraction. With maxTimeInMS 10000 and position
                        // 2500, the seek goes to 0.75.
                        AkSoundEngine.SeekOnEvent("play_" + wwiseEvent[i], SoundSources[i].gameObject, ScrubPlayback(playbackPos), false, playingIDs[i]);
                        playingFoward[i] = true;
                    }
                }
                else if (playbackdir < 0)
                {
                    if (playingFoward[i])
                    {
                        AkSoundEngine.SeekOnEvent("play_" + wwiseEvent[i], SoundSources[i].gameObject, ScrubPlayback(playbackPos), false, playingIDs[i]);
                        playingFoward[i] = false;
                    }
                }
            }
        }
    }

    float ScrubPlayback(int Pos)
    {
        // Returns 1 minus position/maxTimeInMS, measured from the opposite end. Float division by
        // a maxTimeInMS of 0 gives infinity or NaN rather than throwing.
        return ((float)maxTimeInMS - (float)Pos) / (float)maxTimeInMS;
    }

    float PlaybackPercentage(int Pos)
    {
        return (float)Pos / (float)maxTimeInMS;
    }
}
