/*
 * Drives the reticle from pointer events: it is set on entering an object the raycast hits, unset
 * on exit, filled during a long press, and ended on release.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class ReticleUpdater : BaseReticleUpdater, IPointerEnterHandler, IPointerExitHandler, IPointerLongPressingHandler, IPointerLongPressReleasedHandler
{
    public AnimationCurve Curve;

    public void OnPointerEnter(PointerEventData eventData)
    {
        if (eventData.pointerCurrentRaycast.gameObject != null)
        {
            SetReticle();
        }

    }

    public void OnPointerExit(PointerEventData eventData)
    {
        UnsetReticle();
    }

    public void OnPointerLongPressing(DollyPointerEventData eventData)
    {
        // The fill is elapsed time over required time; for example, 0.5 s of a 2 s press gives
        // 0.25.
        FillReticle(eventData.CurrentLongPressTime / eventData.LongPressTime);
    }

    public void OnPointerLongPressReleased(DollyPointerEventData eventData)
    {
        EndFillReticle();
    }
}
