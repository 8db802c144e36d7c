/*
 * Makes an object follow the controller as a held item and registers it with the player's
 * inventory. Awake captures an offset from OffsetTransform, and each controller input update
 * re-places the object from that offset. Start registers the object and then hides it; the object
 * follows the controller only while enabled, because OnEnable and OnDisable add and remove the
 * update handler.
 */
using System.Collections;
using Syritro;
using UnityEngine;

public class InventoryObject : MonoBehaviour {
    private const float ControllerOffset = 0.125f;

    public string Key;
    public Transform OffsetTransform;

    public string HollyDialogConcept;

    private Transform _transform;

    private Quaternion _rotationOffset;
    private Vector3 _positionOffset;

    private void OnEnable() {
        GvrControllerInput.OnPostControllerInputUpdated += OnPostControllerInputUpdated;
    }

    private void OnDisable() {
        GvrControllerInput.OnPostControllerInputUpdated -= OnPostControllerInputUpdated;
    }

    private void Awake() {
        _transform = transform;

        // The rotation offset and the local-space position of OffsetTransform are captured once
        // here. Without an OffsetTransform they are identity and zero, so the object's own origin
        // sits at the hold point.
        _rotationOffset = OffsetTransform == null
            ? Quaternion.identity
            : Quaternion.Inverse(OffsetTransform.transform.rotation) * _transform.rotation;
        _positionOffset = OffsetTransform == null ? Vector3.zero : Quaternion.Inverse(_transform.rotation) * (OffsetTransform.position - _transform.position);
    }

    private IEnumerator Start() {
        yield return StartCoroutine(App.IsReady());

        App_Base<DollyApp>.Instance.Player.Inventory.RegisterInventoryObject(this);
        // Deactivating the object also triggers OnDisable, so it stops following the controller
        // until it is enabled again.
        gameObject.SetActive(false);
    }

    private void OnDestroy() {
        if (App_Base<DollyApp>.Instance != null) {
            App_Base<DollyApp>.Instance.Player.Inventory.UnregisterInventoryObject(this);
        }
    }

    private void OnPostControllerInputUpdated() {
        Vector3 holdPoint = App_Base<DollyApp>.Instance.Player.GvrController.transform.position + (App_Base<DollyApp>.Instance.Player.GvrController.transform.forward * ControllerOffset);
        Quaternion rotation = Quaternion.LookRotation(App_Base<DollyApp>.Instance.Player.GvrController.transform.forward, App_Base<DollyApp>.Instance.Player.GvrController.transform.up);
        _transform.rotation = rotation * _rotationOffset;
        // The hold point is 0.125 units ahead of the controller. Subtracting the rotated offset
        // places the captured OffsetTransform point at the hold point.
        _transform.position = holdPoint + (_transform.rotation * _positionOffset * -1f);
    }

    public void OnEnablePage() { }
}
