/*
 * Sets each target's active state from its EnabledDuringHardwire flag when hardwiring starts, and
 * from its EnabledAtRuntime flag when hardwiring completes.
 */
using System.Collections.Generic;
using UnityEngine;

[ExecuteInEditMode]

public class ToggleObjectsForHardwire : MonoBehaviour {
    [SerializeField] private List<ToggleTask> _targets;
    
    public void OnHardwireStart() {
        foreach (var target  in _targets) {
            target.GameObject.SetActive(target.EnabledDuringHardwire);
        }
    }

    public void OnHardwireComplete() {
        foreach (var target  in _targets) {
            target.GameObject.SetActive(target.EnabledAtRuntime);
        }
    }
}
