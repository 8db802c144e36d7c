/*
 * ScriptableObject asset holding one feedback's audio event name, text, particle system and wait
 * time. TriggerFeedback reads the audio, text and particles.
 */
using UnityEngine;

public class FeedbackElement : ScriptableObject {

    public string audioTrigger;
    public string textElement;
    public ParticleSystem particles;
    public float waitTime;

}
