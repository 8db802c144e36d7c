/*
 * Gives the player's controller its arm model and passes that model to every arm-model receiver
 * beneath it. It also forwards reticle and tooltip updates to whichever laser visual and
 * controller visual are assigned, and skips them when none is assigned.
 */
using UnityEngine;

/// <summary>
/// The player's controller: it follows the arm model's pose and holds the current tool's
/// controller visual and laser, whose reticle and tooltips it updates.
/// </summary>
public class DollyGvrTrackedController : MonoBehaviour
{
    [SerializeField] private DollyGvrArmModel _armModel;
    [SerializeField] private DollyFollowControllerPose _followControllerPose;

    /// <summary>
    /// These are not serialized, so they stay null until assigned at runtime; each use checks for
    /// null.
    /// </summary>
    [System.NonSerialized] public GvrControllerVisual controllerVisual;
    [System.NonSerialized] public DollyGvrLaserVisual laserVisual;

    public GvrBaseArmModel ArmModel
    {
        get { return _armModel; }
    }

    public DollyFollowControllerPose FollowControllerPose
    {
        get { return _followControllerPose; }
    }

    private void Awake()
    {
        PropagateArmModel();
    }

    public void PropagateArmModel()
    {
        // Passing true includes inactive children. Receivers added after Awake get the model only
        // if this method is called again.
        foreach (var receiver in GetComponentsInChildren<IGvrArmModelReceiver>(true))
        {
            receiver.ArmModel = _armModel;
        }
    }

    public void UpdateReticle(Material material)
    {
        if (laserVisual != null)
        {
            laserVisual.SetReticleMaterial(material);
        }
    }

    public void FillReticle(float amount)
    {
        if (laserVisual != null)
        {
            laserVisual.SetReticleFill(amount);
        }
    }

    public void EndFillReticle()
    {
        // A zero fill empties the reticle's long-press fill.
        FillReticle(0f);
    }

    public void SetAppTooltip(string key)
    {
        // Visuals that do not derive from DollyGvrBaseControllerVisual ignore the app tooltip.
        var visual = controllerVisual as DollyGvrBaseControllerVisual;
        if (visual != null)
        {
            visual.SetAppTooltip(key);
        }
    }

    public void SetTouchpadTooltip(string key)
    {
        // Only visuals that implement ITouchpadTooltipUpdater show a touchpad tooltip.
        var visual = controllerVisual as ITouchpadTooltipUpdater;
        if (visual != null)
        {
            visual.SetTouchpadTooltip(key);
        }
    }
}
