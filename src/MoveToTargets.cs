/*
 * Turns an animated object toward a cyclic list of targets in turn, idling at each, while Update
 * feeds the current speed into an animator float. Position is never written by this code.
 */
using System.Collections;
using UnityEngine;

public class MoveToTargets : MonoBehaviour {
    [System.Serializable]
    public class MoventTarget {
        public Transform Target;
        public float IdleTime;
    }

    public MoventTarget[] Targets;
    public float Velocity;
    public string AnimatorParameter;
    private Animator _animator;
    private int _currentTargetIndex;
    private float _currentVelocity;

    IEnumerator Start() {
        _animator = GetComponent<Animator>();

        yield return StartCoroutine(PerformMovement());
    }

    IEnumerator PerformMovement() {
        float startAdjustDist = 1;
        // Runs forever, and Targets must not be empty.
        for (; ; ) {
            MoventTarget currentTarget = Targets[_currentTargetIndex];
            Vector3 offset = (currentTarget.Target.position - transform.position);
            float distance = offset.magnitude;
            while (distance > 0.5f) {
                offset = (currentTarget.Target.position - transform.position);
                distance = offset.magnitude;
                _currentVelocity = Velocity;
                // Within one unit, the heading blends toward the target's forward: at distance 0.8
                // the factor is 0.2. The loop ends once the object is within 0.5.
                float adjustFactor = Mathf.Clamp01(startAdjustDist - distance);
                Vector3 destDir = Vector3.Lerp(offset.normalized, currentTarget.Target.forward , adjustFactor);
                transform.forward = Vector3.Lerp(transform.forward, destDir, Time.deltaTime * 5);
                yield return null;
            }
            // Speed drops to zero only for a positive idle time; otherwise the object keeps its
            // speed into the next leg.
            if (currentTarget.IdleTime > 0) {
                _currentVelocity = 0;
            }
            yield return new WaitForSeconds(currentTarget.IdleTime);
            _currentTargetIndex = _currentTargetIndex >= Targets.Length - 1 ? 0 : _currentTargetIndex + 1;

        }
    }

    void Update() {
        _animator.SetFloat( AnimatorParameter, _currentVelocity, 0.01f, Time.deltaTime );
    }
}
