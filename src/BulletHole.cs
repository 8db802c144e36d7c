/*
 * Shows one decal through a Projector at a hit point, fades it out over a given time and then
 * hides it; BulletHolePool starts and restarts this fade.
 */
using UnityEngine;
using System.Collections;

public class BulletHole : MonoBehaviour
{
    [SerializeField] private float MaxOpacity;
    [SerializeField] private Projector _projector;

    void Start()
    {
        // Copies the material so that changing this instance's opacity does not change other
        // projectors sharing it.
        _projector.material = Instantiate(_projector.material);
    }

    public IEnumerator ShowRoutune(Vector3 pos, Vector3 normal, float fadeDuration)
    {
        Quaternion rot = new Quaternion();
        // The random up vector spins the decal around the surface normal.
        rot.SetLookRotation(normal, Random.onUnitSphere);
        transform.SetPositionAndRotation(pos, rot);
        _projector.enabled = true;

        float opacity = MaxOpacity;
        while (opacity > 0)
        {
            // With MaxOpacity 1 and fadeDuration 2 at 60 fps, opacity drops by about 0.0083 per
            // frame and reaches zero after about 120 frames.
            opacity -= MaxOpacity * Time.deltaTime / fadeDuration;
            _projector.material.SetFloat("_Opacity", opacity);
            yield return null;
        }
        transform.localPosition = Vector3.zero;
        _projector.enabled = false;
    }
}
