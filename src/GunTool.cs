/*
 * Defines gun-specific pointer callbacks and a player tool that reroutes standard pointer down,
 * enter and exit events to them. A pointer down while neither cooldown nor reload is running first
 * notifies the gun-tool handlers on the target. It then fires through Shoot, which lowers the clip
 * count, plays the controller's shot effects, and starts either a reload when the clip is empty or
 * a shot cooldown plus an auto-reload timer. Timings and clip size come from
 * ControllerPreferences, which Start reads once after the app is ready.
 */
using System.Collections;
using Syritro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;

/// <summary>
/// Receivers for the gun tool's rerouted pointer events; GunTool calls these in place of the
/// standard enter, exit and down handlers.
/// </summary>
public interface IGunToolPointerEnterHandler : IEventSystemHandler {
    void OnGunToolPointerEnter(DollyPointerEventData eventData);
}

public interface IGunToolPointerExitHandler : IEventSystemHandler {
    void OnGunToolPointerExit(DollyPointerEventData eventData);
}

public interface IGunToolPointerDownHandler : IEventSystemHandler {
    void OnGunToolPointerDown(DollyPointerEventData eventData);
}

public class GunTool : PlayerTool, IEventOverrideHandler<IPointerDownHandler>,
    IEventOverrideHandler<IPointerEnterHandler>, IEventOverrideHandler<IPointerExitHandler> {
    [SerializeField] private GunToolController _gunToolControllerPrefab;
    private GunToolController _gunToolControllerInstance;

    [SerializeField] private DollyGvrLaserPointer _gunLaserPointerPrefab;
    private DollyGvrLaserPointer _gunLaserPointerInstance;

    public UnityEvent OnReload;

    /// <summary>
    /// Shots left before a forced reload. It is set to GunClipSize in Start and after each reload,
    /// and lowered by one per shot.
    /// </summary>
    private int _currentClipSize;

    private ControllerPreferences _controllerPreferences;
    /// <summary>
    /// These WaitForSeconds objects are built once in Start and reused by every coroutine run, so
    /// preference changes made after Start do not change the timings.
    /// </summary>
    private YieldInstruction _cooldownWaitInstruction;
    private YieldInstruction _reloadWaitInstruction;

    private YieldInstruction _autoReloadCooldownInstruction;

    /// <summary>
    /// _cooldownRoutine and _reloadRoutine are set back to null by their own coroutines when those
    /// end; while either is non-null, pointer downs do not shoot.
    /// </summary>
    private Coroutine _cooldownRoutine;
    private Coroutine _reloadRoutine;
    private Coroutine _autoReloadCooldownRoutine;

    private IEnumerator Start() {
        yield return StartCoroutine(App.IsReady());

        _controllerPreferences = App_Base<DollyApp>.Instance.Preferences.GetPreference<ControllerPreferences>();
        _cooldownWaitInstruction = new WaitForSeconds(_controllerPreferences.GunCooldown);
        _reloadWaitInstruction = new WaitForSeconds(_controllerPreferences.GunReloadTime);
        _autoReloadCooldownInstruction = new WaitForSeconds(_controllerPreferences.AutoReloadTime);

        _currentClipSize = _controllerPreferences.GunClipSize;
    }

    /// <summary>
    /// Picks the gun-tool down handler in the target's hierarchy, or this tool's own object when
    /// there is none, so a down event always has a receiver.
    /// </summary>
    GameObject IEventOverrideHandler<IPointerDownHandler>.GetEventHandler<T>(GameObject target) {
        return UnityEngine.EventSystems.ExecuteEvents.GetEventHandler<IGunToolPointerDownHandler>(target) ?? gameObject;
    }

    /// <summary>
    /// A press during cooldown or reload neither notifies handlers nor shoots, but the event is
    /// still marked used.
    /// </summary>
    void IEventOverrideHandler<IPointerDownHandler>.OverrideExecuteEvent<T>(GameObject target, BaseEventData eventData) {
        if (_cooldownRoutine == null && _reloadRoutine == null) {
            // Handlers run before Shoot, so they see the press before the clip count and cooldown
            // change.
            App_Base<DollyApp>.Instance.InputModule.EventExecutor.Execute<IGunToolPointerDownHandler>(target, eventData, (handler, data) => handler.OnGunToolPointerDown(data as DollyPointerEventData));
            
            Shoot(eventData as DollyPointerEventData);
        }
        
        eventData.Use();
    }

    GameObject IEventOverrideHandler<IPointerDownHandler>.OverrideExecuteHierarchyEvent<T>(GameObject target, BaseEventData eventData) {
        GameObject localPointerDownHandler = null;

        if (_cooldownRoutine == null && _reloadRoutine == null) {
            localPointerDownHandler = App_Base<DollyApp>.Instance.InputModule.EventExecutor.ExecuteHierarchy<IGunToolPointerDownHandler>(target, eventData, (handler, data) => handler.OnGunToolPointerDown(data as DollyPointerEventData));
            
            Shoot(eventData as DollyPointerEventData);
        }
        
        eventData.Use();
        
        // Falls back to this tool's object when no gun-tool handler was found or when the shot was
        // blocked.
        return localPointerDownHandler ?? gameObject;
    }

    /// <summary>
    /// Unlike down, enter and exit are never blocked by cooldown or reload. Their hierarchy
    /// variants return the found handler, or null, without calling Use.
    /// </summary>
    GameObject IEventOverrideHandler<IPointerEnterHandler>.GetEventHandler<T>(GameObject target) {
        return UnityEngine.EventSystems.ExecuteEvents.GetEventHandler<IGunToolPointerEnterHandler>(target);
    }

    void IEventOverrideHandler<IPointerEnterHandler>.OverrideExecuteEvent<T>(GameObject target, BaseEventData eventData) {
        App_Base<DollyApp>.Instance.InputModule.EventExecutor.Execute<IGunToolPointerEnterHandler>(target, eventData, (handler, data) => handler.OnGunToolPointerEnter(data as DollyPointerEventData));
        eventData.Use();
    }

    GameObject IEventOverrideHandler<IPointerEnterHandler>.OverrideExecuteHierarchyEvent<T>(GameObject target, BaseEventData eventData) {
        return App_Base<DollyApp>.Instance.InputModule.EventExecutor.ExecuteHierarchy<IGunToolPointerEnterHandler>(target, eventData, (handler, data) => handler.OnGunToolPointerEnter(data as DollyPointerEventData));
    }

    GameObject IEventOverrideHandler<IPointerExitHandler>.GetEventHandler<T>(GameObject target) {
        return UnityEngine.EventSystems.ExecuteEvents.GetEventHandler<IGunToolPointerExitHandler>(target);
    }

    void IEventOverrideHandler<IPointerExitHandler>.OverrideExecuteEvent<T>(GameObject target, BaseEventData eventData) {
        App_Base<DollyApp>.Instance.InputModule.EventExecutor.Execute<IGunToolPointerExitHandler>(target, eventData, (handler, data) => handler.OnGunToolPointerExit(data as DollyPointerEventData));
        eventData.Use();
    }

    GameObject IEventOverrideHandler<IPointerExitHandler>.OverrideExecuteHierarchyEvent<T>(GameObject target, BaseEventData eventData) {
        return App_Base<DollyApp>.Instance.InputModule.EventExecutor.ExecuteHierarchy<IGunToolPointerExitHandler>(target, eventData, (handler, data) => handler.OnGunToolPointerExit(data as DollyPointerEventData));
    }
    
    
    /// <summary>
    /// Example with GunClipSize 6: shots one to five each start a cooldown and restart the
    /// auto-reload timer. The sixth brings the count to 0 and starts a timed reload instead.
    /// </summary>
    private void Shoot(DollyPointerEventData data) {
        if (_gunToolControllerInstance != null) {
            _gunToolControllerInstance.OnShot(data);
        }

        _currentClipSize--;

        // Each shot cancels any pending auto-reload, so that timer always counts from the most
        // recent shot.
        if (_autoReloadCooldownRoutine != null) {
            StopCoroutine(_autoReloadCooldownRoutine);
            _autoReloadCooldownRoutine = null;
        }

        if (_currentClipSize <= 0) {
            Reload(false);
        }
        else {
            _cooldownRoutine = StartCoroutine(CooldownRoutine());
            _autoReloadCooldownRoutine = StartCoroutine(AutoReloadCooldown());
        }
    }

    private IEnumerator CooldownRoutine() {
        yield return _cooldownWaitInstruction;

        _cooldownRoutine = null;
    }

    /// <summary>
    /// After AutoReloadTime passes with no shot, the clip is refilled; ReadyGunDuringAutoReload
    /// decides whether the GunReloadTime wait is skipped.
    /// </summary>
    private IEnumerator AutoReloadCooldown() {
        yield return _autoReloadCooldownInstruction;

        Reload(_controllerPreferences.ReadyGunDuringAutoReload);
    }

    public void Reload(bool reloadImmediate) {
        // An immediate reload has already finished when StartCoroutine returns, so only a reload
        // that waits is kept.
        Coroutine reloadRoutine = StartCoroutine(ReloadRoutine(reloadImmediate));
        if (!reloadImmediate) {
            _reloadRoutine = reloadRoutine;
        }
    }

    /// <summary>
    /// OnReload and the controller's reload sound fire at once, before any wait. Clearing
    /// _reloadRoutine at the end lets shooting resume.
    /// </summary>
    private IEnumerator ReloadRoutine(bool reloadImmediate) {
        OnReload.Invoke();

        if (_gunToolControllerInstance != null) {
            _gunToolControllerInstance.OnReload();
        }

        if (!reloadImmediate) {
            yield return _reloadWaitInstruction;
        }

        _currentClipSize = _controllerPreferences.GunClipSize;

        _reloadRoutine = null;
    }

    /// <summary>
    /// Both overrides keep the created instance so Shoot and ReloadRoutine can reach the
    /// controller; those calls are skipped while the instance is null.
    /// </summary>
    protected override DollyGvrLaserPointer CreateLaserInstance() {
        _gunLaserPointerInstance = Instantiate(_gunLaserPointerPrefab);

        return _gunLaserPointerInstance;
    }

    protected override GvrControllerVisual CreateControllerInstance() {
        _gunToolControllerInstance = Instantiate(_gunToolControllerPrefab);

        return _gunToolControllerInstance;
    }
}
