/*
 * Posts a named sound event on this GameObject through AkSoundEngine, skipping null or empty
 * names.
 */
using UnityEngine;

[RequireComponent(typeof(AkGameObj))]
public class VKMachineEventReceiver : MonoBehaviour
{
    public void PlaySound(string soundName)
    {
        if(!string.IsNullOrEmpty(soundName))
        {
            AkSoundEngine.PostEvent(soundName, this.gameObject);
        }
    }
}
