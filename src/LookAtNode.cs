/*
 * Turns this object to line up with the current teleport node, either on node changes or when the
 * object is enabled. With LookAway false, the forward vector points from the node through the
 * object; with LookAway true, it points toward the node. The flags keep parts of the current
 * forward vector fixed.
 */
using System.Collections;
using Syritro;
using UnityEngine;

public class LookAtNode : MonoBehaviour {
    [Tooltip("Look away from the node instead of toward")]
    public bool LookAway = false;

    public bool RotateAlongX = true;
    public bool RotateAlongY = true;
    
    [System.NonSerialized] private bool _isRegistered = false;
    
    private IEnumerator Start() {
        yield return App.IsReady();
        // After the app is ready, waits one more frame before reading NodeManager.
        yield return null;

        if (App_Base<DollyApp>.Instance.NodeManager) {
            App_Base<DollyApp>.Instance.NodeManager.OnNodeChange += OnNodeChange;
            _isRegistered = true;
        }
    }

    /// <summary>
    /// Aligns immediately on enable by passing the current node as both the from and the to node.
    /// </summary>
    private void OnEnable() {
        if (App_Base<DollyApp>.Instance != null &&
            App_Base<DollyApp>.Instance.NodeManager != null &&
            App_Base<DollyApp>.Instance.NodeManager.CurrentNode != null) {
            OnNodeChange(App_Base<DollyApp>.Instance.NodeManager.CurrentNode, App_Base<DollyApp>.Instance.NodeManager.CurrentNode);
        }
    }

    private void OnNodeChange(TeleportNode fromNode, TeleportNode toNode) {
        if (!RotateAlongX && !RotateAlongY) {
            return;
        }
        
        Vector3 nodePosition = toNode.transform.position;
        // Example: an object at (0,0,5) and a node at the origin with LookAway false give a
        // forward of (0,0,1).
        Vector3 forward = !LookAway ? transform.position - nodePosition : nodePosition - transform.position;
        forward = forward.normalized;

        // Without Y rotation, the current height is kept. Without X rotation, the current
        // horizontal components are kept. Unity normalizes the mixed vector when it is assigned.
        if (!RotateAlongY) {
            forward.y = transform.forward.y;
        }
        if (!RotateAlongX) {
            forward.x = transform.forward.x;
            forward.z = transform.forward.z;
        }
        transform.forward = forward;
    }

    private void OnDestroy() {
        // Unsubscribes only if Start subscribed and the manager still exists.
        if (_isRegistered && App_Base<DollyApp>.Instance != null && App_Base<DollyApp>.Instance.NodeManager != null) {
            App_Base<DollyApp>.Instance.NodeManager.OnNodeChange -= OnNodeChange;
        }
    }
}
