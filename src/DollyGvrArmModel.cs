/*
 * Works out a head-relative controller pose each time GvrControllerInput reports an update. The
 * controller rotation is the controller's orientation, and its position is the elbow plus the
 * forearm turned by that rotation. The grabbed-object and inventory poses are placed in the same
 * head space by rotating their offsets with the controller. The pointer and gun offsets are
 * returned as they are, relative to the controller.
 */
using UnityEngine;

/// <summary>
/// Places the controller from the head: the forearm turns about the elbow with the controller's
/// orientation. The pointer, gun, grabbed object and inventory poses are fixed offsets from the
/// controller.
/// </summary>
public class DollyGvrArmModel : GvrBaseArmModel
{
    /// <summary>
    /// Head-space elbow; the added height and depth below are summed onto its y and z.
    /// </summary>
    [SerializeField] private Vector3 _elbowPosition = new Vector3(0.195f, -0.5f, 0.075f);
    [SerializeField] private Vector3 _forearm = new Vector3(0f, 0f, 0.25f);
    [SerializeField] private Vector3 _pointerOffset = new Vector3(0f, -0.009f, 0.099f);
    [SerializeField] private float _pointerTilt = 15f;
    [SerializeField] private Vector3 _gunPointerOffset = new Vector3(0f, 0.05f, 0.1f);
    [SerializeField] private Vector3 _grabbableObjectOffset = new Vector3(0f, 0f, 0.15f);
    [SerializeField] private Vector3 _inventoryOffset = new Vector3(0f, 0.1f, 0.2f);

    public float addedElbowHeight;
    public float addedElbowDepth;

    private Vector3 _controllerPosition;
    private Quaternion _controllerRotation = Quaternion.identity;

    public override Vector3 ControllerPositionFromHead
    {
        get { return _controllerPosition; }
    }

    public override Quaternion ControllerRotationFromHead
    {
        get { return _controllerRotation; }
    }

    public Vector3 PointerPositionFromController
    {
        get { return _pointerOffset; }
    }

    public Quaternion PointerRotationFromController
    {
        // Pitches the pointer about its x axis by _pointerTilt degrees, relative to the
        // controller.
        get { return Quaternion.Euler(_pointerTilt, 0f, 0f); }
    }

    public Vector3 GunPointerPositionFromController
    {
        get { return _gunPointerOffset; }
    }

    public Quaternion GunPointerRotationFromController
    {
        get { return Quaternion.identity; }
    }

    public Vector3 GrabbableObjectWristPosition
    {
        // The offset turns with the controller, so the held object stays ahead of the wrist along
        // the forearm.
        get { return _controllerPosition + _controllerRotation * _grabbableObjectOffset; }
    }

    public Quaternion GrabbableObjectWristRotation
    {
        get { return _controllerRotation; }
    }

    public Vector3 InventoryWristPosition
    {
        get { return _controllerPosition + _controllerRotation * _inventoryOffset; }
    }

    public Quaternion InventoryWristRotation
    {
        get { return _controllerRotation; }
    }

    private void OnEnable()
    {
        GvrControllerInput.OnControllerInputUpdated += OnControllerInputUpdated;
        // Run once at enable so the pose is valid before the first input update arrives.
        OnControllerInputUpdated();
    }

    private void OnDisable()
    {
        GvrControllerInput.OnControllerInputUpdated -= OnControllerInputUpdated;
    }

    private void OnControllerInputUpdated()
    {
        _controllerRotation = GvrControllerInput.Orientation;
        var elbow = _elbowPosition + new Vector3(0f, addedElbowHeight, addedElbowDepth);
        // With identity rotation and no added height or depth: (0.195, -0.5, 0.075) + (0, 0, 0.25)
        // = (0.195, -0.5, 0.325). Turned 90° about y, the forearm becomes (0.25, 0, 0), giving
        // (0.445, -0.5, 0.075).
        _controllerPosition = elbow + _controllerRotation * _forearm;
    }
}
