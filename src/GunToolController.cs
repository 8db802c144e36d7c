/*
 * Plays a shot's effects on the controller: a muzzle flash, a hit particle chosen from the object
 * under the pointer, and a sound event. A reload only posts its own sound event.
 */
using Syritro;
using UnityEngine;
using UnityEngine.EventSystems;

[RequireComponent(typeof(AkGameObj))]
public class GunToolController : DollyGvrBaseControllerVisual {
    [SerializeField] private ParticleSystem _muzzleFlash;
    [SerializeField] private ParticleSystem _hitFlash;
    [SerializeField] private ParticleSystem _hitBloodFlash;
    
    [SerializeField] private string _soundEvent;
    [SerializeField] private string _reloadSoundEvent;


    public void OnShot(DollyPointerEventData data) {
        _muzzleFlash.Play();

        // The default hit particle is used when there is no event data, no raycast hit, or no
        // GunHitVisual. HitType.None shows no hit effect, Flesh uses the blood effect, and any
        // other type keeps the default.
        var hitFlash = _hitFlash;
        var hitType = HitType.Default;
        if (data != null) {
            var raycastResult = data.pointerCurrentRaycast;
            if (raycastResult.gameObject) {
                var hitVisual = data.pointerCurrentRaycast.gameObject.GetComponent<GunHitVisual>();
                if (hitVisual) {
                    hitType = hitVisual.HitType;
                }
            }
        }

        switch (hitType) {
            case HitType.None:
                hitFlash = null;
                break;
            case HitType.Flesh:
                hitFlash = _hitBloodFlash;
                break;
        }

        // The hit effect is placed at the laser reticle and turned to face the player before it
        // plays.
        if (hitFlash) {
            hitFlash.transform.position = App_Base<DollyApp>.Instance.Player.GvrController.laserVisual.reticle.transform.position;
            hitFlash.transform.LookAt(App_Base<DollyApp>.Instance.Player.transform);
            hitFlash.Play();
        }

        AkSoundEngine.PostEvent(_soundEvent, gameObject);
    }

    public void OnReload() {
        AkSoundEngine.PostEvent(_reloadSoundEvent, gameObject);
    }

    public override void OnVisualUpdate(bool updateImmediately = false) { }
}
