/*
 * Posts Wwise events on this object and keeps the latest playing ID. That sound can then be
 * stopped through StopWwiseEvent, or on destroy when _stopOnDestory is set.
 */
using UnityEngine;

public class PlayWwiseEventOnObject : MonoBehaviour
{
    [SerializeField] private bool _stopMultiplePlayback = false;
    [SerializeField] private bool _stopOnDestory        = false;

    bool oneshotPlayed = false;

    /// <summary>
    /// 0 means there is nothing to stop. Each post overwrites the ID, so only the most recent
    /// instance can be stopped here.
    /// </summary>
    uint playingId = 0;

    public void PlayWwiseEvent(string wwiseEvent)
    {
        playingId = AkSoundEngine.PostEvent(wwiseEvent, gameObject);
    }

    public void PlayWwiseOneshot(string wwiseEvent)
    {
        // Posts only the first time it is called; later calls do nothing, whatever event they
        // pass.
        if (!oneshotPlayed)
        {
            playingId = AkSoundEngine.PostEvent(wwiseEvent, gameObject);
            oneshotPlayed = true;

        }
    }

    public void StopWwiseEvent()
    {
        if(playingId != 0)
        {
            AkSoundEngine.StopPlayingID(playingId);
        }

        playingId = 0;
    }

    void OnDestroy()
    {
        if (_stopOnDestory)
        {
            StopWwiseEvent();
        }
    }
}
