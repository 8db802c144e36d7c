/*
 * Animation-event handlers that post Wwise events on this object. They post only when the firing
 * clip's blend weight exceeds 0.5, so a clip contributing half or less stays silent.
 */
using UnityEngine;

public class WwiseAnimEvent : MonoBehaviour
{
    public void FemaleFootstep(AnimationEvent inEvent)
    {
        if (inEvent.animatorClipInfo.weight > 0.5)
        {
            AkSoundEngine.PostEvent("play_sx_npc_footstep_female", gameObject);
        }
    }

    public void PlayWwiseEvent(AnimationEvent inEvent)
    {
        if (inEvent.animatorClipInfo.weight > 0.5)
        {
            // The event name comes from the animation event's string parameter.
            AkSoundEngine.PostEvent(inEvent.stringParameter, gameObject);
        }
    }
}
