/*
 * Raises EnterTrigger and ExitTrigger when the main camera's position moves into or out of the
 * assigned collider, testing once per frame against colliders on the HeadboxCollision layer.
 */
using UnityEngine;
using UnityEngine.Events;

[RequireComponent(typeof(Collider))]
public class PlayerPositionTrigger : MonoBehaviour
{
    [SerializeField]
    private Collider _collider;

    private int _headboxLayerMask;

    public UnityEvent EnterTrigger;
    public UnityEvent ExitTrigger;
    private bool _prevInsideCollider;

    /// <summary>
    /// Static and shared by all instances: the first instance to update in a frame fills it, and
    /// the rest reuse it. It holds at most three hits.
    /// </summary>
    private static readonly Collider[] _castResults = new Collider[3];

    private static int _hitCount;
    private static int _lastUpdated;

    private void Awake()
    {
        _headboxLayerMask = LayerMask.GetMask("HeadboxCollision");
    }

    private void Update()
    {
        if (_lastUpdated != Time.frameCount)
        {
            var hmdPosition = Camera.main.transform.position;
            // A zero-radius sphere finds the colliders that contain the point, triggers included.
            _hitCount = Physics.OverlapSphereNonAlloc (
                hmdPosition, 0.0f, _castResults, _headboxLayerMask, QueryTriggerInteraction.Collide);

            _lastUpdated = Time.frameCount;

            // Clears the slots past this frame's hits so they hold no references from earlier
            // frames.
            for (int i = _hitCount; i < _castResults.Length; i++)
            {
                _castResults[i] = null;
            }
        }

        bool insideCollider = false;
        for (int i = 0; i < _hitCount; i++)
        {
            if (_collider == _castResults[i])
            {
                insideCollider = true;
                break;
            }
        }

        if (insideCollider && !_prevInsideCollider)
            EnterTrigger.Invoke();
        else if (!insideCollider && _prevInsideCollider)
            ExitTrigger.Invoke();

        _prevInsideCollider = insideCollider;
    }
}
