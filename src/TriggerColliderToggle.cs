/*
 * Flips the enabled state of the referenced collider on each call to ToggleCollider.
 */
using UnityEngine;


public class TriggerColliderToggle : MonoBehaviour {

    public Collider _collider;

    public void ToggleCollider() {

        if (_collider.enabled) {

            _collider.enabled = false;
        } 
        else {

            _collider.enabled = true;
        }

    }
}
