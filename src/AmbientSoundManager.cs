/*
 * Starts and stops this object's Wwise ambience and forwards values to named Wwise RTPCs and
 * states. On Start it posts each non-empty ambient event on this object and sets the global
 * "Reverb" state to "Tyrell" or "Normal". On destroy it posts a stop event for each one, derived
 * from the event name. Some RTPC setters target this object and others set the value globally.
 * PlayEventOnce uses the played flag to post at most one event per component.
 */
using System;
using UnityEngine;

public class AmbientSoundManager : MonoBehaviour
{
    [Header("Main Wwise 2D Ambient Events")]
    public string[] ambientEvents;
    public bool tyrellReverb = false;

    /// <summary>
    /// Read and set only by PlayEventOnce. Once it is true, later calls do nothing, so only the
    /// first event passed ever plays.
    /// </summary>
    bool played = false;

    void Start ()
    {
        // Start ambience
        if (ambientEvents.Length > 0)
        {
            for (int i = 0; i < ambientEvents.Length; i++)
            {
                if (ambientEvents[i] != string.Empty)
                {
                    AkSoundEngine.PostEvent(ambientEvents[i], gameObject);
                }
            }
        }
        // "Reverb" is a global state, so the manager whose Start runs last decides it.
        if (tyrellReverb)
            AkSoundEngine.SetState("Reverb", "Tyrell");
        else
            AkSoundEngine.SetState("Reverb", "Normal");
    }

    void OnDestroy()
    {
        // Stop ambience
        if (ambientEvents.Length > 0)
        {
            for (int i = 0; i < ambientEvents.Length; i++)
            {
                if (ambientEvents[i] != string.Empty)
                {
                    // For example, "play_amb_street" becomes "stop_amb_street". Every lowercase
                    // "play" is replaced, and a name without one is posted unchanged.
                    var stopEvent = ambientEvents[i].Replace("play", "stop");
                    AkSoundEngine.PostEvent(stopEvent, gameObject);
                }
            }
        }
    }

    public void PlayAmbOnTeleport(string playEvent)
    {
        AkSoundEngine.PostEvent(playEvent, gameObject);
    }

    public void SetRainVolRTPC (float RTPCVal)
    {
        AkSoundEngine.SetRTPCValue("Rain_Vol", RTPCVal, gameObject);
    }

    public void SetObservatoryAmbLP(float RTPCVal)
    {
        AkSoundEngine.SetRTPCValue("Outdoors_LP", RTPCVal, gameObject);
    }

    public void SetShootingRangeVol(float RTPCVal)
    {
        AkSoundEngine.SetRTPCValue("shootingrange_vol", RTPCVal, gameObject);
    }

    public void SetFountainVol(float RTPCVal)
    {
        // No game object is passed here, so this RTPC is set globally, unlike the rain,
        // observatory and shooting-range setters.
        AkSoundEngine.SetRTPCValue("water_fountain_vol", RTPCVal);
    }

    public void SetElevatorState(string State)
    {
        AkSoundEngine.SetState("elevator", State);
    }

    public void SetKrishnaVolume(float RTPCVal)
    {
        // Also global, like the fountain volume.
        AkSoundEngine.SetRTPCValue("krishna_vol", RTPCVal);
    }
    public void SetChefSFXState(string State)
    {
        AkSoundEngine.SetState("chef_node", State);
    }

    public void PlayEventOnce(string WwiseEvent)
    {
        if (!played)
        {
            AkSoundEngine.PostEvent(WwiseEvent, gameObject);
            played = true;
        }
    }
}
