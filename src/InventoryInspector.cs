/*
 * Waits for the app to be ready, then listens for inventory clicks. A clicked object's dialog
 * concept is performed by _holly only when _holly is assigned, the concept is non-empty, and
 * _holly is not already speaking.
 */
using System.Collections;
using Syritro;
using UnityEngine;

public class InventoryInspector : MonoBehaviour {
    [SerializeField] private OmnipresentActor _holly;

    private IEnumerator Start() {
        yield return App.IsReady();

        App_Base<DollyApp>.Instance.ToolStack.InventoryTool.InventoryClicked += OnInventoryClicked;
    }

    private void OnDestroy() {
        // Unsubscribes only while the app instance still exists, since the tool stack is reached
        // through it.
        if (App_Base<DollyApp>.Instance != null) {
            App_Base<DollyApp>.Instance.ToolStack.InventoryTool.InventoryClicked -= OnInventoryClicked;
        }
    }

    private void OnInventoryClicked(InventoryObject inventoryObject) {
        if (_holly && !string.IsNullOrEmpty(inventoryObject.HollyDialogConcept)) {
            if (!_holly.Speaking) {
                _holly.PerformLine(inventoryObject.HollyDialogConcept);
            }
        }
    }
}
