/*
 * A player tool that turns left and right controller clicks into page changes on a Paginator on
 * the same object. Page count drives both cycling and tooltips: more than one page enables cycling
 * and shows the previous and next keys, otherwise the tooltips are blanked. The controller visual
 * and laser are instantiated from hidden prefabs through the base tool's factory overrides.
 */
using System.Collections;
using Syritro;
using UnityEngine;
using UnityEngine.EventSystems;

[RequireComponent(typeof(Paginator))]
public class PaginationTool : PlayerTool
{
    private const string previousKey = "tag_Previous";
    private const string nextKey = "tag_Next";

    [SerializeField] protected Paginator _paginator;

    [SerializeField, HideInInspector] protected PaginationControllerVisual _controllerPrefab;
    protected PaginationControllerVisual _controllerInstance;
    [SerializeField, HideInInspector] private DollyGvrLaserPointer _laserPointerPrefab;

    private bool _cyclingEnabled;

    public Paginator Paginator
    {
        get { return _paginator; }
    }

    public bool CyclingEnabled
    {
        get { return _cyclingEnabled; }
    }

    /// <summary>
    /// Subscribes before the base routine, then applies the current count once after it. The base
    /// routine is expected to create _controllerInstance, which UpdateTooltips needs.
    /// </summary>
    protected override IEnumerator OnEnableRoutine()
    {
        _paginator.PageCountUpdated += OnPageCountUpdated;

        yield return StartCoroutine(base.OnEnableRoutine());

        // Runs after base enable, which is expected to create _controllerInstance used here; the
        // pages already there set cycling as a change would.
        OnPageCountUpdated(_paginator.PageCount);
    }

    protected override void OnDisable()
    {
        _paginator.PageCountUpdated -= OnPageCountUpdated;

        base.OnDisable();
    }

    /// <summary>
    /// The count argument is ignored and PageCount is read instead. Example: 1 page disables
    /// cycling and blanks both tooltips.
    /// </summary>
    private void OnPageCountUpdated(int count)
    {
        if (_paginator.PageCount > 1)
        {
            _cyclingEnabled = true;
        }
        else
        {
            _cyclingEnabled = false;
        }

        UpdateTooltips();
    }

    protected virtual void UpdateTooltips()
    {
        if (_paginator.PageCount > 1)
        {
            _controllerInstance.SetLeftButtonTooltip(previousKey);
            _controllerInstance.SetRightButtonTooltip(nextKey);
        }
        else
        {
            _controllerInstance.SetLeftButtonTooltip(string.Empty);
            _controllerInstance.SetRightButtonTooltip(string.Empty);
        }
    }

    protected override void HandleTouch(ButtonType button, DollyPointerEventData eventData)
    {
        if (_controllerInstance)
        {
            _controllerInstance.OnTouch(button, _isTouching, _isPressing);
        }
    }

    /// <summary>
    /// The click is consumed even when cycling is off, so a single-page tool still swallows it.
    /// </summary>
    protected override void HandleClick(ButtonType button, DollyPointerEventData eventData)
    {
        if (CyclingEnabled && _paginator)
        {
            _paginator.HandleClick(button, eventData);
        }

        eventData.Use();
    }

    protected override GvrControllerVisual CreateControllerInstance()
    {
        _controllerInstance = Instantiate(_controllerPrefab);
        return _controllerInstance;
    }

    protected override DollyGvrLaserPointer CreateLaserInstance()
    {
        return Instantiate(_laserPointerPrefab);
    }
}
