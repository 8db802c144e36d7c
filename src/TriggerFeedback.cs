/*
 * Plays a FeedbackElement's audio, text and particles when PlayFeedback is called, optionally only
 * the first time.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(AkGameObj))]
public class TriggerFeedback : MonoBehaviour {

    public FeedbackElement feedback;
    public Text textUI;

    public bool triggerOnce = true;
    private bool isTriggered;

    public void PlayFeedback() {
        Debug.Log("feedback should play");
        // With triggerOnce set, the first call marks the feedback as triggered before playing it,
        // so later calls return. With triggerOnce cleared, every call plays.
        if (isTriggered && triggerOnce) {

            return;
        }
        
        if(triggerOnce){

            isTriggered = true;
        }
        
        // Each part is optional: audio needs a non-empty event name, text needs both text and a
        // target Text, and particles need a system. The feedback asset itself must be set.
        if (!string.IsNullOrEmpty(feedback.audioTrigger)) {

            PlayAudio();
        }

        if (!string.IsNullOrEmpty(feedback.textElement) && textUI != null) {

            SetUI();
        }

        if (feedback.particles != null) {

            PlayParticles();
        }

    }

    private void SetUI() {

        textUI.text = feedback.textElement;
    }

    private void PlayAudio() {

        AkSoundEngine.PostEvent(feedback.audioTrigger, gameObject);
    }

    private void PlayParticles() {

        feedback.particles.Play();
    }
}
