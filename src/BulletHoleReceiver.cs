/*
 * Places a decal where a gun-tool pointer press hits this object, using the direction from the
 * camera to the hit point as the decal's facing.
 */
using UnityEngine;

public class BulletHoleReceiver : MonoBehaviour, IGunToolPointerDownHandler
{
    [SerializeField] private BulletHolePool _pool;

    public void OnGunToolPointerDown(DollyPointerEventData eventData)
    {
        _pool.Show(eventData.pointerCurrentRaycast.worldPosition, 
                   eventData.pointerCurrentRaycast.worldPosition - eventData.enterEventCamera.transform.position);
    }
}
