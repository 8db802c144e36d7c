/*
 * Lets an object be picked by a pointer click and animated into the player's grab offset transform
 * while the grab tool holds it. Select raises SelectedEvent, registers with GrabbableObjectTool,
 * sets the button hints and starts the grab coroutine, optionally going through an initial target
 * first. The tool forwards clicks to HandleInteract, which either saves the object to the
 * inventory and destroys it or raises OnInteract. Deselect animates the object back to where it
 * started, or to an inspected transform. Every animation reads curves from _controllerPrefs, which
 * Start fills only after the app reports ready.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.Serialization;

[RequireComponent(typeof(TooltipObject), typeof(Collider))]
public class GrabbableObject : MonoBehaviour, IPointerClickHandler
{
    const string hoverTooltipKey = "tooltip_pick_up";

    public UnityEvent PutInInventoryEvent;
    public UnityEvent OnInteract;
    public UnityEvent SelectedEvent;
    public UnityEvent DeselectedEvent;
    public ObjectType ObjectType;
    [SerializeField, Tooltip("Stop grabbing an interactable object when interacting with it.")] bool _stopGrabbingOnInteract = false;
    public Transform GrabbedTransform = null;
    [SerializeField] string _inventoryKey = null;

    Coroutine _grabCoroutine = null;
    Coroutine _returnToOriginCoroutine = null;
    ControllerPreferences _controllerPrefs = null;
    Transform _transform = null;
    Vector3 _originPosition = Vector3.zero;
    Quaternion _originRotation = Quaternion.identity;
    Transform _originalParent = null;

	[SerializeField, FormerlySerializedAs("_returnToInspectedTransform")] bool _dropToInspectedTransform = false;
    [SerializeField] Transform _inspectedTransform = null;
    [SerializeField] Transform _initialGrabTarget = null;
    [SerializeField]
    string selectedTouchpadTooltipKey = "tooltip_keep";
    [SerializeField]
    string selectedAppTooltipKey = "tooltip_drop";

    bool _selected = false;

    void Awake()
    {
        _transform = transform;
        // The origin pose is the world pose at Awake, used by ReturnToOrigin unless dropping to
        // the inspected transform.
        _originPosition = _transform.position;
        _originRotation = _transform.rotation;

        if(_transform.parent == null)
        {
            // A root object gets a new empty parent, so ReturnToOrigin always has a parent to
            // reattach to.
            _originalParent = new GameObject("GrabbableObjectParent").transform;
        }
        else
        {
            _originalParent = _transform.parent;
        }
    }

    IEnumerator Start()
    {
        yield return Syritro.App.IsReady();
        
        _controllerPrefs = DollyApp.Instance.Preferences.GetPreference<ControllerPreferences>();
    }

    public void HandleInteract(PlayerTool.ButtonType button, DollyPointerEventData eventData)
    {
        switch(ObjectType)
        {
            case ObjectType.Pickup:
                PutInInventory();
                DollyApp.Instance.ToolStack.GrabbableObjectTool.RemoveTool();
                // Marks the pointer event as used once the object has handled it.
                eventData.Use();
                break;

            case ObjectType.Interactable:
                OnInteract.Invoke();
                if (_stopGrabbingOnInteract)
                    DollyApp.Instance.ToolStack.GrabbableObjectTool.RemoveTool();
                eventData.Use();
                break;

            default:
                break;
        }
    }
    
    public void OnPointerClick(PointerEventData eventData) {
        Select();
    }

    void PutInInventory()
    {
        DollyApp.Instance.SaveData.SetBool(_inventoryKey, true);

        if (PutInInventoryEvent != null)
            PutInInventoryEvent.Invoke();

        // Deselect(false) clears the tool and UI without raising DeselectedEvent, since the object
        // is destroyed next.
        Deselect(false);
        Destroy(gameObject);
    }

    public bool IsInInventory()
    {
        return DollyApp.Instance.SaveData.GetBool(_inventoryKey);
    }

    void Select()
    {
        SelectedEvent.Invoke();
        DollyApp.Instance.ToolStack.GrabbableObjectTool.CurrentGrabbedObject = this;
        DollyApp.Instance.ToolStack.GrabbableObjectTool.SetAsCurrentTool();

		DollyApp.Instance.Player.GrabbableObjectUI.SetApp(true, selectedAppTooltipKey);

        // GetPersistentEventCount counts only listeners assigned in the inspector, so an
        // Interactable with only runtime listeners also gets no touchpad hint.
        if (ObjectType == ObjectType.Interactable && OnInteract.GetPersistentEventCount() == 0)
        {
            DollyApp.Instance.Player.GrabbableObjectUI.SetTouchpad(false);
        }
        else
        {
            DollyApp.Instance.Player.GrabbableObjectUI.SetTouchpad(true, selectedTouchpadTooltipKey);
        }
        

        if (_initialGrabTarget == null)
        {
            _grabCoroutine = StartCoroutine(HandleGrab(_transform.position));
        }
        else
        {
            _grabCoroutine = StartCoroutine(HandleGrabWithInitialTarget());
        }

        // Stops a return animation still running from a previous deselect so it doesn't fight the
        // grab.
        if (_returnToOriginCoroutine != null)
            StopCoroutine(_returnToOriginCoroutine);
    }

    public void Deselect(bool invokeCallback = true)
    {
        DollyApp.Instance.ToolStack.GrabbableObjectTool.CurrentGrabbedObject = null;

        if (DollyApp.Instance.ToolStack.GrabbableObjectTool.isActiveAndEnabled)
        {
            DollyApp.Instance.ToolStack.GrabbableObjectTool.RemoveTool();
        }

        if (invokeCallback)
            DeselectedEvent.Invoke();
        
        DollyApp.Instance.Player.GrabbableObjectUI.SetOff();

        // Stops whichever grab stage is current; HandleGrabWithInitialTarget replaces this handle
        // when it moves on to HandleGrab.
        if(_grabCoroutine != null)
            StopCoroutine(_grabCoroutine);

        // If original parent no longer exists
        if(_originalParent == null && !object.ReferenceEquals(_originalParent, null))
        {
            Destroy(gameObject);
        }

        // A coroutine cannot be started on an inactive object, e.g. one being destroyed with its
        // scene.
        if (isActiveAndEnabled)
            _returnToOriginCoroutine = StartCoroutine(ReturnToOrigin());
    }

    IEnumerator ReturnToOrigin()
    {
        // Reattaching keeps the world pose, so the animation starts from where the object was
        // held.
        _transform.SetParent(_originalParent, true);
        Vector3 fromPos = _transform.position;
        Quaternion fromRot = _transform.rotation;

        Vector3 returnPosition = _dropToInspectedTransform ? _inspectedTransform.position : _originPosition;
        Quaternion returnRotation = _dropToInspectedTransform ? _inspectedTransform.rotation : _originRotation;

        float currentTime = 0;
        // The curve is sampled at elapsed seconds and the loop ends by time, so the final pose is
        // the curve value at ReturnToOriginTime; e.g. a curve reaching 1 by then lands exactly on
        // the return pose.
        while(currentTime < _controllerPrefs.ReturnToOriginTime)
        {
            currentTime += Time.deltaTime;
            var t = _controllerPrefs.ReturnToOriginCurve.Evaluate(currentTime);
            _transform.position = Vector3.Lerp(fromPos, returnPosition, t);
            _transform.rotation = Quaternion.Slerp(fromRot, returnRotation, t);
            yield return null;
        }
    }

    IEnumerator HandleGrab(Vector3 fromWorldPosition)
    {
        _transform.SetParent(DollyApp.Instance.Player.GrabbableObjectOffsetTransform, true);
        // The start point is converted into the offset transform's local space, because the loop
        // animates localPosition after the reparent.
        Vector3 originPosition = DollyApp.Instance.Player.GrabbableObjectOffsetTransform.InverseTransformPoint(fromWorldPosition);
        // With a GrabbedTransform, this rotation and the negated local offset below are chosen so
        // that, at unit scale, GrabbedTransform ends up at the offset transform's origin and
        // orientation. Without one, the object's own pivot goes there.
        Quaternion tempTargetRotation = GrabbedTransform != null ? Quaternion.Inverse(GrabbedTransform.transform.rotation) * _transform.rotation : Quaternion.identity;
        Vector3 targetPosition = GrabbedTransform != null ? tempTargetRotation * _transform.worldToLocalMatrix.MultiplyPoint(GrabbedTransform.transform.position) * -1 : Vector3.zero;
        Quaternion fromRot = _transform.localRotation;
        Quaternion targetRot = GrabbedTransform != null ? tempTargetRotation : Quaternion.identity;
        
        float currentTime = 0f;
        float t = 0;

        do
        {
            currentTime += Time.deltaTime;
            t = _controllerPrefs.MoveToPositionCurve.Evaluate(currentTime);
            _transform.localPosition = Vector3.Lerp(originPosition, targetPosition, t);
            _transform.localRotation = Quaternion.Slerp(fromRot, targetRot, t);
            yield return null;
        } while (t < 1);
    }

    IEnumerator HandleGrabWithInitialTarget()
    {
        Vector3 originPosition = _transform.position;
        Vector3 targetInitialPosition = _initialGrabTarget.position;
        float currentTime = 0f;
        float t = 0;

        do
        {
            currentTime += Time.deltaTime;
            t = _controllerPrefs.MoveToInitialPositionCurve.Evaluate(currentTime);
            _transform.position = Vector3.Lerp(originPosition, targetInitialPosition, t);
            yield return null;
        } while (t < 1);

        // Start grab coroutien
        _grabCoroutine = StartCoroutine(HandleGrab(_initialGrabTarget.position));
    }
}
