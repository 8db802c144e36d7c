using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// The pointer of a tool: its laser is cast along this object's forward, and its visual shows
/// where it hits.
/// </summary>
public class DollyGvrLaserPointer : MonoBehaviour
{
    [SerializeField] private DollyGvrLaserVisual _laserVisual;

    public float maxPointerDistance = 20f;

    public DollyGvrLaserVisual LaserVisual
    {
        get { return _laserVisual; }
    }

    public Ray GetRay()
    {
        return new Ray(transform.position, transform.forward);
    }

    public void OnPointerHover(RaycastResult raycast)
    {
        if (_laserVisual != null)
        {
            _laserVisual.SetDistance(raycast.gameObject != null ? raycast.distance : _laserVisual.maxLaserDistance);
        }
    }
}
