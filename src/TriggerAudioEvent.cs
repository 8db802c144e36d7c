/*
 * Plays a Wwise event on this object once, after a random delay, or repeatedly at random
 * intervals, depending on waitToTrigger and repeat. A triggered flag combined with onlyOnce stops
 * later TriggerAudio calls. A separate stop event and a direct custom-event method post without
 * checking that flag.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


[RequireComponent(typeof(AkGameObj))]
public class TriggerAudioEvent : MonoBehaviour
{

    /// <summary>
    /// An empty _eventName makes TriggerAudio do nothing; an empty _stopAudioEventName makes
    /// TriggerStopAudio do nothing.
    /// </summary>
    public string _eventName;
    public string _stopAudioEventName;

    public bool triggerOnStart;
    public float initialWaitTime;
    public bool repeat;
    public bool waitToTrigger;

    /// <summary>
    /// The random delays used by WaitTime and Repeater are drawn from minWait to maxWait.
    /// </summary>
    public bool onlyOnce = true;
    public float minWait = 1f;
    public float maxWait = 3f;


    private bool triggered;

    private void Start() {

        if (triggerOnStart) {

            TriggerAudio();
        }

    }

    public void TriggerAudio()
    {

        if (string.IsNullOrEmpty(_eventName))
        {
            return;
        }

        // triggered is set only once a post has happened or the repeat has started, so onlyOnce
        // blocks only calls made after that point.
        if (onlyOnce && triggered) {

            return;
        }

        // With a delay and no repeat, the event posts once after a random wait, and the method
        // returns without logging.
        if (waitToTrigger && !repeat) {

            StartCoroutine(WaitTime());
            return;
        }

        else if (!waitToTrigger) {

            AkSoundEngine.PostEvent(_eventName, gameObject);
            triggered = true;
        }
 

        // Repeater can run alongside the immediate post, so with repeat set the event also keeps
        // playing at random intervals afterwards.
        if (repeat) {

            StartCoroutine(Repeater());
        }

        Syritro.Log.Info(Tag.Audio, "Play audio on event trigger: " + _eventName);
            
    }

    /// <summary>
    /// Does not check or set triggered, so onlyOnce does not limit this method.
    /// </summary>
    public void TriggerCustomAudioEvent(string audioEvent) {

        if (string.IsNullOrEmpty(audioEvent)) {

            return;
        }
        AkSoundEngine.PostEvent(audioEvent, this.gameObject);
    }


    /// <summary>
    /// The loop has no exit condition, so it keeps posting for as long as Unity keeps this
    /// component's coroutines running.
    /// </summary>
    IEnumerator Repeater() {

        triggered = true;
       while(true){

            yield return new WaitForSeconds(Random.Range(minWait, maxWait));
            AkSoundEngine.PostEvent(_eventName, gameObject);
            Syritro.Log.Info(Tag.Audio, "Play audio on repeat: " + _eventName);
        
        }
        
    }

    IEnumerator WaitTime() {
    
        yield return new WaitForSeconds(Random.Range(minWait, maxWait));
        AkSoundEngine.PostEvent(_eventName, gameObject);
        Syritro.Log.Info(Tag.Audio, "Play audio on wait: " + _eventName);
        triggered = true;
    }

    public void TriggerStopAudio()
    {

        if (string.IsNullOrEmpty(_stopAudioEventName))
        {
            return;
        }
        else
        {
            // Posted on the same game object as the play event.
            AkSoundEngine.PostEvent(_stopAudioEventName, gameObject);
            Syritro.Log.Info(Tag.Audio, "stop audio: " + _stopAudioEventName);
        }
    }

    
    IEnumerator WaitOnStart(float waitTime) { 


        yield return new WaitForSeconds(waitTime);
        AkSoundEngine.PostEvent(_eventName, gameObject);
        triggered = true;
        TriggerAudio();
    }
}
