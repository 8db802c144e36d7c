/*
 * Shows the reticle when the gun tool's pointer enters with a raycast hit, and hides it on every
 * exit.
 */
using UnityEngine.EventSystems;

public class GunToolReticleUpdater : BaseReticleUpdater, IGunToolPointerEnterHandler, IGunToolPointerExitHandler {
    public void OnGunToolPointerEnter(DollyPointerEventData eventData) {
        if (eventData.pointerCurrentRaycast.gameObject != null) {
            SetReticle();
        }
    }

    public void OnGunToolPointerExit(DollyPointerEventData eventData) {
        UnsetReticle();
    }
}
