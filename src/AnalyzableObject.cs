/*
 * Links the required GrabbableObject's select and deselect events to gaze triggers on a separate
 * trigger collider. When the object is grabbed, its colliders are enabled and gaze listeners are
 * added. The first gazing callback marks the object inspected, raises Inspected and stops
 * listening for gazing. After that, gaze enter shows the icons and interaction tag and gaze exit
 * hides them. While the tag is shown, a coroutine keeps it at the offset captured in Start and
 * turns it away from the player at the end of each frame. Deselecting removes the listeners, hides
 * the tag and turns the colliders off.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Events;

[RequireComponent(typeof(GrabbableObject))]
public class AnalyzableObject : MonoBehaviour
{
    public bool IsInspected { get; private set; } = false;
    /// <summary>
    /// Filled by serialization and hidden in the inspector; OnEnable and OnDisable dereference it
    /// with no null check, so it must already be assigned before the component is enabled.
    /// </summary>
    [SerializeField, HideInInspector] GrabbableObject _targetObject = null;
    [SerializeField, Tooltip("The collider used for the gaze triggers.")] Collider _trigger = null;
    [SerializeField, Tooltip("The gameobject being used as a blocking collider.")] Collider _blockingCollider = null;
    [SerializeField, Tooltip("The interaction tag that's tethered to the object when grabbing it.")] InteractionTag _interactionTag = null;
    [SerializeField, Tooltip("The icons on the grabbable object that are turned on and off when being anazlyed.")] SpriteRenderer[] _analyzeIcons = null;
    GazingTrigger _gazingTrigger = null;
    GazeEnterTrigger _gazeEnterTrigger = null;
    GazeExitTrigger _gazeExitTrigger = null;
    Transform _transform = null;
    /// <summary>
    /// World-space offset of the tag from this object, taken once in Start; e.g. tag at (0, 1.5, 0)
    /// and object at (0, 1, 0) gives (0, 0.5, 0), and GazingRoutine then keeps the tag 0.5 above
    /// wherever the object moves.
    /// </summary>
    Vector3 _interactionTagOffset = Vector3.zero;
    public UnityEvent Inspected;

    YieldInstruction _waitForEndOfFrame = null;

    void Start()
    {
        // Colliders stay off until the object is selected, so the gaze triggers on them cannot
        // fire for an object that isn't held.
        EnableColliders(false);
        HideAnalyzeTag();

        _transform = transform;

        if (_interactionTag)
        {
            _interactionTag.enabled = false;
            _interactionTagOffset = _interactionTag.TagLocation.position - _transform.position;
        }

        _waitForEndOfFrame = new WaitForEndOfFrame();
    }

    void OnEnable()
    {
        _targetObject.SelectedEvent.AddListener(OnSelectedEvent);
        _targetObject.DeselectedEvent.AddListener(OnDeselectedEvent);
        if (_trigger)
        {
            // The three trigger components come from the trigger collider's object; the listen and
            // stop methods skip any that end up null.
            _gazingTrigger = _trigger.gameObject.GetOrAddComponent<GazingTrigger>();
            _gazeEnterTrigger = _trigger.gameObject.GetOrAddComponent<GazeEnterTrigger>();
            _gazeExitTrigger = _trigger.gameObject.GetOrAddComponent<GazeExitTrigger>();
        }
    }

    void OnDisable()
    {
        _targetObject.SelectedEvent.RemoveListener(OnSelectedEvent);
        _targetObject.DeselectedEvent.RemoveListener(OnDeselectedEvent);
    }

    void OnSelectedEvent()
    {
        // The gazing listener is added only until the first inspection, while enter and exit are
        // listened to on every grab so the tag can be reshown later.
        if (!IsInspected) ListenToGaze();
        ListenToGazeEnterExit();
        EnableColliders(true);
    }

    void OnDeselectedEvent()
    {
        if (!IsInspected) StopListeningToGaze();
        StopListeningToGazeEnterExit();
        EnableColliders(false);
    }

    void EnableColliders(bool active)
    {
        if (_blockingCollider) _blockingCollider.enabled = active;
        if (_trigger) _trigger.enabled = active;
    }

    void ListenToGaze()
    {
        if (_gazingTrigger)
            _gazingTrigger.Trigger.AddListener(OnGazing);
    }

    void ListenToGazeEnterExit()
    {
        if (_gazeEnterTrigger)
        {
            _gazeEnterTrigger.Trigger.AddListener(OnGazeEnter);
        }
        if (_gazeExitTrigger)
        {
            _gazeExitTrigger.Trigger.AddListener(OnGazeExit);
        }
    }

    void StopListeningToGaze()
    {
        if (_gazingTrigger)
            _gazingTrigger.Trigger.RemoveListener(OnGazing);
    }

    void StopListeningToGazeEnterExit()
    {
        if (_gazeEnterTrigger)
        {
            _gazeEnterTrigger.Trigger.RemoveListener(OnGazeEnter);
        }
        if (_gazeExitTrigger)
        {
            _gazeExitTrigger.Trigger.RemoveListener(OnGazeExit);
        }
        HideAnalyzeTag();
    }

    /// <summary>
    /// On the first gaze the tag is shown at once, and the object is marked inspected. The gazing
    /// listener is then removed, and ListenToGaze never adds it back because IsInspected stays
    /// true.
    /// </summary>
    void OnGazing(DollyGazeEventData eventData)
    {
        if (!IsInspected)
        {
            ShowAnalyzeTag();
        }

        SetInspected();
        StopListeningToGaze();
    }

    void SetInspected()
    {
        IsInspected = true;
        Inspected.Invoke();
    }

    public void OnGazeEnter(DollyGazeEventData eventData)
    {
        if (IsInspected)
        {
            ShowAnalyzeTag();
        }
    }

    public void OnGazeExit(DollyGazeEventData eventData)
    {
        HideAnalyzeTag();
    }

    void ShowAnalyzeTag()
    {
        for (int i = 0; i < _analyzeIcons.Length ; i++)
        {
            _analyzeIcons[i].enabled = true;
        }

        if (_interactionTag)
        {
            // The tag is disabled in Start, and a disabled tag has no UI to show.
            _interactionTag.enabled = true;
            _interactionTag.Show();
        }

        // A new routine is started on each show; HideAnalyzeTag stops the one stored here.
        _gazingRoutine = StartCoroutine(GazingRoutine());
    }

    void HideAnalyzeTag()
    {
        // The routine is stopped before hiding so the tag is no longer repositioned after it
        // disappears.
        if(_gazingRoutine != null)
        {
            StopCoroutine(_gazingRoutine);
            _gazingRoutine = null;
        }

        if (_interactionTag)
            _interactionTag.Hide();

        for (int i = 0; i < _analyzeIcons.Length; i++)
        {
            _analyzeIcons[i].enabled = false;
        }
    }

    Coroutine _gazingRoutine = null;
    IEnumerator GazingRoutine()
    {
        if (_interactionTag == null)
            yield break;

        var interactionTagTransform = _interactionTag.TagLocation;
        var playerTransform = DollyApp.Instance.Player.transform;
        while (true)
        {
            interactionTagTransform.position = _transform.position + _interactionTagOffset;
            // The forward axis points from the player to the tag, so the tag's front faces away
            // from the player, with world up kept as up.
            interactionTagTransform.rotation = Quaternion.LookRotation(_interactionTag.TagLocation.position - playerTransform.position, Vector3.up);

            yield return _waitForEndOfFrame;
        }
    }
}
