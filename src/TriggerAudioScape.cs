/*
 * On Start, calls TriggerAudio on every non-null TriggerAudioEvent in the list, so each one
 * follows its own delay, repeat and once-only settings.
 */
using System.Collections.Generic;
using UnityEngine;

public class TriggerAudioScape : MonoBehaviour {

    public List<TriggerAudioEvent> audioEvents;

    private void Start() {

        foreach (TriggerAudioEvent item in audioEvents) {

            if (item == null) {

                continue;
            }

            item.TriggerAudio();
        }

        
    }
}
