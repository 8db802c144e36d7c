/*
 * Forwards a gun-tool pointer-down to each listed collider that the pointer's raycasts hit, via
 * that collider's GunToolPointerDownTrigger.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class GunplayCollissionHandler : MonoBehaviour, IGunToolPointerDownHandler {

    public Collider[] HitColliders;

    public void OnGunToolPointerDown(DollyPointerEventData eventData) {

        foreach (Collider childCollider in HitColliders) {
            // Find returns a default RaycastResult, whose isValid is false, when nothing matches.
            if ( eventData.RaycastResultCache.Find( (res) => { return res.gameObject == childCollider.gameObject; } ).isValid ) {
                childCollider.gameObject.GetComponent<GunToolPointerDownTrigger>().OnGunToolPointerDown( eventData );
            }
        }
    }
}
