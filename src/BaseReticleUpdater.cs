/*
 * Base for components that swap the controller reticle: subclasses call SetReticle to show
 * HoverMaterial and UnsetReticle to fall back to the current tool's default, which also runs
 * whenever the component is disabled.
 */
using UnityEngine;

public abstract class BaseReticleUpdater : MonoBehaviour
{
    public Material HoverMaterial;

    private void OnDisable()
    {
        UnsetReticle();
    }

    protected virtual void SetReticle()
    {
        // A hover material without a main texture leaves the reticle as it is.
        if (HoverMaterial != null && HoverMaterial.mainTexture != null)
        {
            DollyApp.Instance.Player.GvrController.UpdateReticle(HoverMaterial);
        }
    }

    protected virtual void UnsetReticle()
    {
        // With no app instance there is nothing to restore, so this returns early.
        if (DollyApp.Instance == null)
        {
            return;
        }
        PlayerTool tool = DollyApp.Instance.ToolStack.GetCurrentTool();

        if (tool.DefaultReticleMaterial == null)
        {
            DollyApp.Instance.Player.GvrController.UpdateReticle(null);
        }
        else
        {
            DollyApp.Instance.Player.GvrController.UpdateReticle(tool.DefaultReticleMaterial);
        }
    }

    protected virtual void FillReticle(float amount)
    {
        DollyApp.Instance.Player.GvrController.FillReticle(amount);
    }

    protected virtual void EndFillReticle()
    {
        DollyApp.Instance.Player.GvrController.EndFillReticle();
    }
}
