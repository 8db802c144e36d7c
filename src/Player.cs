/*
 * Drives the player rig: it moves and turns the rig directly or behind a screen fade, holds an
 * Inventory, and warns when the tracked head leaves a play area. Teleport posts a sound and hands
 * a callback to PlayerFader.Fade, so Move runs only once the screen is covered, and then the
 * caller's hooks run. Once the app is ready and the headset tracks position, a coroutine checks
 * the head's local offset each frame. It calls RequestPlayerRecenter only when the inside/outside
 * state flips, which shows or clears the fader's out-of-bounds warning.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Syritro;


/// <summary>
/// Player Controller class that handles player controls and features like
/// locomotion and teleporting.
/// </summary>
[RequireComponent(typeof(AkGameObj))]
public class Player : MonoBehaviour
{
    public PlayerFader PlayerFader;
    public SyritroFPS GvrFps;
    public DollyGvrTrackedController GvrController;
    public Transform GrabbableObjectOffsetTransform;
    public Transform InventoryTransform;
    public GrabbedObjectUI GrabbableObjectUI;
    public DollyMenu DollyMenu;
    public SubtitleManager SubtitleManager;
    public GvrRecenterOnlyController GvrRecenterOnlyController;

    [SerializeField]
    private RotatableObject _rotater;

    [SerializeField]
    private string _teleportAudioEventName;

    public Inventory Inventory { get; private set; }

    public Vector3 DefaultPosition = new Vector3(0f, 1.6f, 0f);

    /// <summary>
    /// Set in Awake, so Transform returns null until then.
    /// </summary>
    private Transform _transform;
    public Transform Transform
    {
        get
        {
            return _transform;
        }
    }

    void Awake()
    {
        _transform = transform;
        Inventory = new Inventory();
    }

    public void ResetPosition()
    {
        transform.position = DefaultPosition;
    }

    IEnumerator Start()
    {
        yield return App.IsReady();
        if (GvrHeadset.SupportsPositionalTracking)
        {
            StartCoroutine(CheckPlayerBounds());
        }
    }

    public void OnSwipe(DollyPointerEventData eventData)
    {
        if (DollyMenu.CurrentState == DollyMenu.MenuState.Closed)
            _rotater.OnSwipe(eventData);
    }

    /// <summary>
    /// Keeps the rig's current rotation and forwards to the full overload.
    /// </summary>
    public Coroutine Teleport(Vector3 position, Action onFadeIn = null,
        IEnumerator whileFaded = null, Action onFadeOut = null)
    {
        return Teleport(position, _transform.rotation, onFadeIn, whileFaded, onFadeOut);
    }

    public void OpenMenu()
    {
        DollyMenu.OpenMenu();
    }

    public void CloseMenu()
    {
        DollyMenu.CloseMenu();
    }

    public Coroutine Teleport(Vector3 position, Quaternion rotation, Action onFadeIn = null,
       IEnumerator whileFaded = null, Action onFadeOut = null)
    {
        // A request made while the fade animator is mid-transition on layer 0 is dropped: there is
        // no sound and no move, and the method returns null.
        if (!PlayerFader.FadeAnimator.IsInTransition(0))
        {
            AkSoundEngine.PostEvent(_teleportAudioEventName, gameObject);
            // Move runs in the fade-in callback, while the screen is covered, so the jump is not
            // seen; onFadeIn runs right after it.
            return PlayerFader.Fade(onFadeInComplete: () =>
            {
                Move(position, rotation);
                if (onFadeIn != null)
                    onFadeIn();
            }, whileFaded: whileFaded, onFadeOutComplete: onFadeOut);
        }
        else
        {
            return null;
        }
    }

    public void Move(Vector3 position, Quaternion rotation)
    {
        Transform.position = position;
        Transform.rotation = rotation;
    }

    public void LookAt(Transform target)
    {
        Transform head = Camera.main.transform;
        Vector3 relative = target.position - head.position;
        Vector3 projectedForward = new Vector3(head.forward.x, 0.0f, head.forward.z);

        Vector3 projectedRelative = new Vector3(relative.x, 0.0f, relative.z);

        // Vector3.Angle is unsigned (0 to 180), so the sign comes from the y term of the cross
        // product. With forward (0,0,1) and a target to the right at (1,0,0), the term is 0*0 -
        // 1*1 = -1, so the angle stays +90 and the rig turns right. A target at (-1,0,0) gives +1,
        // and the angle becomes -90.
        float angle = Vector3.Angle(projectedForward, projectedRelative);
        if ((projectedForward.x * projectedRelative.z)
            - (projectedForward.z * projectedRelative.x) > 0)
        {
            angle *= -1f;
        }

        transform.rotation *= Quaternion.AngleAxis(angle, Vector3.up);
    }

    // Helper coroutine to inform player when they are outside bounds
    private IEnumerator CheckPlayerBounds()
    {
        float bounds = App_Base<DollyApp>.Instance.Preferences.GetPreference<AppPreferences>().PlayerBounds;
        var pos = Camera.main.transform.localPosition;
        // The bounds value is compared with the squared length of the camera's local position.
        bool prevOutside = pos.sqrMagnitude > bounds;
        // Inverting the starting state makes the first pass of the loop see a change, so
        // RequestPlayerRecenter is called once with the real state at startup.
        prevOutside = !prevOutside;
        // The loop ends on the first frame the component is found disabled.
        while (enabled)
        {
            pos = Camera.main.transform.localPosition;
            bool outside = pos.sqrMagnitude > bounds;
            if (prevOutside != outside)
            {
                RequestPlayerRecenter(outside);
                prevOutside = outside;
            }
            yield return null;
        }
    }

    public void RequestPlayerRecenter(bool shouldRecenter)
    {
        if (shouldRecenter)
        {
            // If localization is not ready, the warning is shown with null text.
            string text = !App_Base<DollyApp>.Instance.Localization.GetIsReady ? null : App_Base<DollyApp>.Instance.Localization["tag_recenter_warning"];
            PlayerFader.FadeOutOfBounds(text);
        }
        else
        {
            PlayerFader.ClearOutOfBounds();
        }
    }
}
