/*
 * Gives the event system hits from the pointer set on DollyGvrPointerInputModule instead of from a
 * screen position: each Raycast call casts that pointer's ray and appends every collider hit.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Casts the current pointer's laser against the colliders on the layers of eventMask, up to the
/// pointer's distance.
/// </summary>
public class DollyGvrPointerPhysicsRaycaster : BaseRaycaster
{
    public LayerMask eventMask = Layers.InteractableLayerMask;

    public override Camera eventCamera
    {
        get { return GetComponent<Camera>(); }
    }

    public override void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList)
    {
        var pointer = DollyGvrPointerInputModule.Pointer;
        if (pointer == null)
        {
            // With no pointer set, nothing is appended, so this raycaster reports no hits.
            return;
        }
        // The eventData position plays no part here; the ray comes from the pointer's transform.
        var hits = Physics.RaycastAll(pointer.GetRay(), pointer.maxPointerDistance, eventMask);
        for (var i = 0; i < hits.Length; i++)
        {
            resultAppendList.Add(new RaycastResult
            {
                gameObject = hits[i].collider.gameObject,
                module = this,
                distance = hits[i].distance,
                worldPosition = hits[i].point
            });
        }
    }
}
