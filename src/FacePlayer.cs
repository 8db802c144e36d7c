/*
 * Each frame turns this object so its forward axis points at the player, or directly away when the
 * inverse flag is set, keeping world up as up.
 */
using UnityEngine;

public class FacePlayer : MonoBehaviour
{
    Transform _transform = null;
    [SerializeField] private bool _inverseForward = false;

    private void Awake()
    {
        _transform = transform;
    }

    void Update()
    {
        if (_inverseForward)
        {
            _transform.rotation = Quaternion.LookRotation(_transform.position - DollyApp.Instance.Player.transform.position, Vector3.up);
        }
        else
        {
            _transform.rotation = Quaternion.LookRotation(DollyApp.Instance.Player.transform.position - _transform.position, Vector3.up);
        }
    }
}
