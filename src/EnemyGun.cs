/*
 * Plays a muzzle flash and posts a Wwise sound event on this object each time Shoot is called.
 */
using UnityEngine;

public class EnemyGun : MonoBehaviour
{
    [SerializeField] private ParticleSystem _muzzleFlash;
    [SerializeField] private string _soundEvent;

    public void Shoot() {
        _muzzleFlash.Play();
        AkSoundEngine.PostEvent(_soundEvent, gameObject);
    }
}
