/*
 * Defines the touchpad event interfaces and the base class for controller tools that
 * PlayerToolStack enables and disables. Enabling a tool builds its own controller visual and laser
 * pointer under the tracked controller, wires them into the app, and then sets the internal flag
 * that WaitUntilEnabled waits for. Disabling destroys those instances and clears the flag. Pointer
 * and touch events set the touch and press flags, map the touch position to a touchpad region, and
 * pass it to HandleTouch or HandleClick for subclasses. The generic event methods let a tool that
 * also implements IEventOverrideHandler take over event dispatch.
 */
using System;
using System.Collections;
using JetBrains.Annotations;
using UnityEngine;

using UnityEngine.Events;
using UnityEngine.EventSystems;
using App = DollyApp;

#region Types

public interface IAppButtonClickHandler : IEventSystemHandler
{
    void OnAppButtonClick(DollyPointerEventData eventData);
}

public interface ITouchDownHandler : IEventSystemHandler
{
    void OnTouchDown(DollyPointerEventData eventData);
}

public interface ITouchDragHandler : IEventSystemHandler
{
    void OnTouchDrag(DollyPointerEventData eventData);
}

public interface ITouchUpHandler : IEventSystemHandler
{
    void OnTouchUp(DollyPointerEventData eventData);
}

#endregion

public abstract class PlayerTool : MonoBehaviour, IAppButtonClickHandler, ITouchDownHandler, ITouchDragHandler, ITouchUpHandler,
    IPointerClickHandler, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler
{
    /// <summary>
    /// Touchpad regions produced by GetButtonType. App is never returned by it and stands for the
    /// separate app button.
    /// </summary>
    public enum ButtonType
    {
        Center,
        Top,
        Left,
        Bottom,
        Right,
        App
    }
    
    public UnityEvent EnableTool;
    public UnityEvent DisableTool;

    private const string exitTooltipKey = "tag_Exit";
    public DollyGvrLaserPointer LaserPointerInstance { get; private set; }
    public GvrControllerVisual ControllerInstance { get; private set; }
    public Material DefaultReticleMaterial;

    public bool TagsVisibleOnActivate;

    /// <summary>
    /// Fraction of the touchpad's full width and height that counts as the centre square. At 0.33,
    /// touches within about 0.165 of the middle on both axes are Center.
    /// </summary>
    [Range(0f, 1f)] public float CenterButtonRadius = 0.33f;

    [SerializeField] protected bool _removeToolWithAppClick;

    private float _defaultMaxLaserDistance;

    public string DefaultAppTooltip { get; set; }
    public string DefaultTouchpadTooltip { get; set; }

    protected bool _isTouching;
    protected bool _isPressing;
    protected bool _internalEnabled;

    /// <summary>
    /// Caches the WaitUntil objects that the tool stack yields on. They poll _internalEnabled, so
    /// each wait ends only once OnEnableRoutine or OnDisable has finished its setup or teardown.
    /// </summary>
    protected virtual void Awake()
    {
        _waitUntilEnabled = new WaitUntil(() => _internalEnabled);
        _waitUntilDisabled = new WaitUntil(() => !_internalEnabled);        
        // This is because we don't want to call OnEnable and OnDisable when
        // this gameObject is moved in and out of the scene.
        enabled = false;
        
        if (_removeToolWithAppClick)
        {
            // Tools that leave on an app click show the exit tooltip, unless a subclass later
            // assigns another one.
            DefaultAppTooltip = exitTooltipKey;
        }
    }

    protected virtual void OnEnable()
    {
        StartCoroutine(OnEnableRoutine());
    }

    /// <summary>
    /// Runs as a coroutine, so the tool only counts as enabled once this finishes. If the app does
    /// not exist yet, it first waits for it to be ready.
    /// </summary>
    protected virtual IEnumerator OnEnableRoutine()
    {
        if (Syritro.App.Instance == null)
        {
            yield return StartCoroutine(Syritro.App.IsReady());
        }
        
        DollyGvrTrackedController gvrController = App.Instance.Player.GvrController;

        ControllerInstance = CreateControllerInstance();
        // Passing false keeps the prefab's local offsets, so the visual sits relative to the
        // controller rather than at its world position.
        ControllerInstance.transform.SetParent(gvrController.transform, false);
        App.Instance.Player.GvrController.controllerVisual = ControllerInstance;

        LaserPointerInstance = CreateLaserInstance();
        LaserPointerInstance.transform.SetParent(gvrController.transform, false);
        App.Instance.Player.GvrController.laserVisual = LaserPointerInstance.LaserVisual;

        // The laser's own maximum distance must be cached before EnableControllerLaser runs,
        // because that method writes this cached value back to the laser.
        _defaultMaxLaserDistance = LaserPointerInstance.LaserVisual.maxLaserDistance;
        EnableControllerLaser();

        LaserPointerInstance.LaserVisual.controller = ControllerInstance.transform;

        LaserPointerInstance.LaserVisual.ArmModel = App.Instance.Player.GvrController.ArmModel;

        DollyGvrPointerInputModule.Pointer = LaserPointerInstance;

        App.Instance.Player.GvrController.UpdateReticle(DefaultReticleMaterial);
            
        App.Instance.Player.GvrController.SetAppTooltip(DefaultAppTooltip);
        App.Instance.Player.GvrController.SetTouchpadTooltip(DefaultTouchpadTooltip);

        App.Instance.Player.GvrController.PropagateArmModel();
        // Setting this releases WaitUntilEnabled, which the tool stack's enable routine yields on
        // before it runs the next queued routine.
        _internalEnabled = true;

        EnableTool.Invoke();
    }

    private WaitUntil _waitUntilEnabled;
    private WaitUntil _waitUntilDisabled;

    public IEnumerator WaitUntilEnabled()
    {
        yield return _waitUntilEnabled;
    }

    public IEnumerator WaitUntilDisabled()
    {
        yield return _waitUntilDisabled;
    }

    /// <summary>
    /// Destroys the per-tool visuals that OnEnableRoutine created, so the next enable builds fresh
    /// instances. Clearing the flag releases WaitUntilDisabled.
    /// </summary>
    protected virtual void OnDisable()
    {
        if (LaserPointerInstance != null)
        {
            Destroy(LaserPointerInstance.gameObject);
        }

        if (ControllerInstance != null)
        {
            Destroy(ControllerInstance.gameObject);
        }
        _internalEnabled = false;

        DisableTool.Invoke();
    }

    /// <summary>
    /// Undoes DisableControllerLaser by restoring the cached distance, raycast events and reticle.
    /// It does nothing while no app instance exists.
    /// </summary>
    public void EnableControllerLaser()
    {
        if (App.Instance != null)
        {
            App.Instance.Player.GvrController.laserVisual.maxLaserDistance = _defaultMaxLaserDistance;
            App.Instance.InputModule.Impl.RayCastEventsEnabled = true;
            App.Instance.Player.GvrController.laserVisual.reticle.gameObject.SetActive(true);
        }
    }

    public void DisableControllerLaser()
    {
        if (App.Instance != null)
        {
            // A zero maximum distance together with disabled raycast events stops the laser from
            // reaching or triggering anything.
            App.Instance.Player.GvrController.laserVisual.maxLaserDistance = 0;
            App.Instance.InputModule.Impl.RayCastEventsEnabled = false;
            App.Instance.Player.GvrController.laserVisual.reticle.gameObject.SetActive(false);
        }
    }

    #region Pointer Overrides

    /// <summary>
    /// Shows the laser in its highlight colours while it points at this tool's object.
    /// OnPointerExit puts the cached colours back.
    /// </summary>
    public virtual void OnPointerEnter(PointerEventData eventData)
    {
        App.Instance.Player.GvrController.laserVisual.laserColor = this.LaserPointerInstance.LaserVisual.HighlightLaserColor;
        App.Instance.Player.GvrController.laserVisual.laserColorEnd = this.LaserPointerInstance.LaserVisual.HighlightLaserColorEnd;
    }

    public virtual void OnPointerExit(PointerEventData eventData)
    {
        App.Instance.Player.GvrController.laserVisual.laserColor = this.LaserPointerInstance.LaserVisual.CachedLaserColor;
        App.Instance.Player.GvrController.laserVisual.laserColorEnd = this.LaserPointerInstance.LaserVisual.CachedLaserColorEnd;
    }

    #endregion

    #region Dolly Overrides

    public void OnTouchDrag(DollyPointerEventData eventData)
    {
        // this happens alongside onDrag of pointer interface on movement and this isn't needed just for click
        // with Handlers no need for overriden polling, however still need this interface to work.
        _isTouching = true;
        OnTouch(eventData);
    }

    public void OnTouchDown(DollyPointerEventData eventData)
    {
        _isTouching = true;
        OnTouch(eventData);
    }

    public void OnTouchUp(DollyPointerEventData eventData)
    {
        _isTouching = false;
        _isPressing = false;
        OnTouch(eventData);
    }

    /// <summary>
    /// Only the Dolly event type carries a touch position, so other pointer events clear the press
    /// flag and are then ignored.
    /// </summary>
    public void OnPointerClick(PointerEventData eventData)
    {
        _isPressing = false;
        DollyPointerEventData data = eventData as DollyPointerEventData;
        if (data != null)
        {
            OnClick(data);
        }
    }
    
    public void OnPointerDown(PointerEventData eventData)
    {
        _isPressing = true;
        DollyPointerEventData data = eventData as DollyPointerEventData;
        if (data != null)
        {
            OnTouch(data);
        }
    }
    
    public void OnPointerUp(PointerEventData eventData)
    {
        _isPressing = false;
        DollyPointerEventData data = eventData as DollyPointerEventData;
        if (data != null)
        {
            OnTouch(data);
        }
    }

    protected virtual DollyGvrLaserPointer CreateLaserInstance()
    {
        return Instantiate(App.Instance.ToolStack.DefaultLaserPointer);
    }

    protected virtual GvrControllerVisual CreateControllerInstance()
    {
        return Instantiate(App.Instance.ToolStack.DefaultToolController);
    }

	public bool ExecuteEvents<T>(GameObject target, BaseEventData eventData, ExecuteEvents.EventFunction<T> functor)
		where T : IEventSystemHandler
	{
	    // A tool that implements IEventOverrideHandler<T> does the whole dispatch itself, and the
	    // result reports whether the event was used. Otherwise the functor runs only when this
	    // tool handles T. Casting through object is what lets the compiler convert the class to
	    // the type parameter T.
	    var overrideHandler = this as IEventOverrideHandler<T>;
	    if (overrideHandler != null)
	    {
	        overrideHandler.OverrideExecuteEvent<T>(target, eventData);
	        return eventData.used;
	    }
	    
	    if (!(this is T))
		{
			return false;
		}

		functor((T) (object) this, eventData);
		return eventData.used;
	}

    /// <summary>
    /// Both lookups return null unless the tool implements IEventOverrideHandler&lt;T&gt;.
    /// </summary>
    public GameObject ExecuteHierarchy<T>(GameObject target, BaseEventData eventData, ExecuteEvents.EventFunction<T> functor) where T : IEventSystemHandler
    {
        var overrideHandler = this as IEventOverrideHandler<T>;
        return overrideHandler?.OverrideExecuteHierarchyEvent<T>(target, eventData);
    }

    public GameObject GetEventHandler<T>(GameObject root) where T : IEventSystemHandler
    {
        var overrideHandler = this as IEventOverrideHandler<T>;
        return overrideHandler?.GetEventHandler<T>(root);
    }

    #endregion

    #region App Overrides

    /// <summary>
    ///     Sets the current tool
    /// </summary>
    public void SetAsCurrentTool()
    {
        if (App.Instance != null)
        {
            App.Instance.ToolStack.SetCurrentTool(this);
        }
    }

    /// <summary>
    ///     Removes current tool from the tool stack.
    /// </summary>
    [Obsolete]
    public void RemoveCurrentTool()
    {
        RemoveTool();
    }    
    
    /// <summary>
    ///     Removes tool
    /// </summary>
    public void RemoveTool()
    {
        if (App.Instance != null)
        {
            App.Instance.ToolStack.RemoveTool(this);
        }
    }

    /// <summary>
    /// When set to leave on an app click, the tool removes itself from the stack and marks the
    /// event used so no other handler acts on it.
    /// </summary>
    public virtual void OnAppButtonClick(DollyPointerEventData eventData)
    {
        if (_removeToolWithAppClick)
        {
            RemoveTool();
            eventData.Use();
        }
    }

    #endregion

    private void OnTouch(DollyPointerEventData eventData)
    {
        HandleTouch(GetButtonType(eventData.TouchPosition), eventData);
    }

    protected virtual void HandleTouch(ButtonType button, DollyPointerEventData eventData)
    {
    }

    private void OnClick(DollyPointerEventData eventData)
    {
        HandleClick(GetButtonType(eventData.TouchPosition), eventData);
    }

    protected virtual void HandleClick(ButtonType button, DollyPointerEventData eventData)
    {
    }

    /// <summary>
    /// Expects positions from 0 to 1 on each axis. A centre-square test comes first, then the two
    /// diagonals y = x and y = 1 − x split the rest into four triangles. Examples at the default
    /// radius: (0.6, 0.55) is Center, (0.5, 0.9) is Bottom, (0.1, 0.5) is Left, (0.9, 0.5) is Right
    /// and (0.5, 0.1) is Top. A point exactly on y = x goes to the Right or Top branch.
    /// </summary>
    private ButtonType GetButtonType(Vector2 touchPosition)
    {
        if ((Mathf.Abs(touchPosition.x - .5f) * 2) < CenterButtonRadius &&
            (Mathf.Abs(touchPosition.y - .5f) * 2) < CenterButtonRadius)
        {
            return ButtonType.Center;
        }

        if (touchPosition.y > touchPosition.x)
        {
            if (touchPosition.y > 1 - touchPosition.x)
            {
                return ButtonType.Bottom;
            }
            return ButtonType.Left;
        }

        if (touchPosition.y > 1 - touchPosition.x)
        {
            return ButtonType.Right;
        }
        return ButtonType.Top;
    }
}
