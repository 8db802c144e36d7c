/*
 * Places this object at one of several arm-model poses after each controller input update. The
 * pose enum picks which pair of local position and rotation to read from the arm model. These are
 * turned into world space through the parent transform, so the object needs a parent.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

public class DollyFollowControllerPose : MonoBehaviour, IGvrArmModelReceiver
{
    public enum DollyPose
    {
        GunLaser,
        GrabbableObject,
        ControllerFromHead,
        PointerFromController,
        InventoryController
    }

    public GvrBaseArmModel ArmModel {
        get { return _armModel; }
        // The as-cast stores null for any arm model that is not a DollyGvrArmModel, and the pose
        // updates are then skipped.
        set { _armModel = value as DollyGvrArmModel; }
    }

    public DollyPose pose;
    private Transform _transform;
    [SerializeField]
    private DollyGvrArmModel _armModel;

    private void Awake()
    {
        _transform = transform;
    }

    private void OnEnable()
    {
        GvrControllerInput.OnPostControllerInputUpdated += OnPostControllerInputUpdated;
    }

    private void OnDisable()
    {
        GvrControllerInput.OnPostControllerInputUpdated -= OnPostControllerInputUpdated;
    }

    private void OnPostControllerInputUpdated()
    {
        if (_armModel == null)
        {
            return;
        }

        Vector3 localPosition;
        Quaternion localRotation;

        switch (pose)
        {
            case DollyPose.ControllerFromHead:
                localPosition = _armModel.ControllerPositionFromHead;
                localRotation = _armModel.ControllerRotationFromHead;
                break;

            case DollyPose.PointerFromController:
                localPosition = _armModel.PointerPositionFromController;
                localRotation = _armModel.PointerRotationFromController;
                break;

            case DollyPose.GunLaser:
                localPosition = _armModel.GunPointerPositionFromController;
                localRotation = _armModel.GunPointerRotationFromController;
                break;

            case DollyPose.GrabbableObject:
                localPosition = _armModel.GrabbableObjectWristPosition;
                localRotation = _armModel.GrabbableObjectWristRotation;
                break;

            case DollyPose.InventoryController:
                localPosition = _armModel.InventoryWristPosition;
                localRotation = _armModel.InventoryWristRotation;
                break;

            default:
                // This is reached only with a pose value outside the five named cases, such as an
                // integer cast to the enum.
                throw new Exception("Invalid mode.");
        }

        Transform parent = _transform.parent;
        // Position goes through TransformPoint, so the parent's scale applies; rotation is the
        // parent rotation times the local rotation.
        _transform.SetPositionAndRotation(parent.TransformPoint(localPosition), parent.rotation * localRotation);
    }
}
