using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// The controller's input module. Each frame its Impl casts the current Pointer's laser through
/// the raycasters and dispatches the pointer, app button, touch, swipe and gaze events through the
/// EventExecutor.
/// </summary>
public class DollyGvrPointerInputModule : BaseInputModule
{
    public static DollyGvrLaserPointer Pointer { get; set; }

    [SerializeField] private float _longPressTime = 1f;
    [SerializeField] private float _swipeAngleRange = 30f;
    [SerializeField] private float _minSwipeDistance = 0.2f;
    [SerializeField] private float _minSwipeVelocity = 0.5f;

    public DollyGvrPointerInputModuleImpl Impl { get; private set; }
    public DollyGvrEventExecutor EventExecutor { get; private set; }

    protected override void Awake()
    {
        base.Awake();
        EventExecutor = new DollyGvrEventExecutor();
        Impl = new DollyGvrPointerInputModuleImpl(eventSystem, EventExecutor, _longPressTime,
            new DaydreamSwipeDetector(_swipeAngleRange, _minSwipeDistance, _minSwipeVelocity));
    }

    public override void Process()
    {
        Impl.Process();
    }
}
