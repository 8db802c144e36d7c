/*
 * Posts a Wwise event named by the caller on this component's game object, and ignores null or
 * empty names.
 */
using UnityEngine;


public class AudioEventTrigger : MonoBehaviour {
    

    public void TriggerCustomAudioEvent(string audioEvent) {

        if (string.IsNullOrEmpty(audioEvent)) {

            return;
        }

        AkSoundEngine.PostEvent(audioEvent, gameObject);

    }
}
