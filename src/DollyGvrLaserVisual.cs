/*
 * Draws a pointer's reticle. It is moved along the local z axis to the hit distance, and its
 * renderer is switched and filled. The colors are read from the inspector and cached at Awake.
 */
using UnityEngine;

/// <summary>
/// The laser and reticle of a pointer: the reticle sits where the laser hits, at most
/// maxLaserDistance away, and shows the hover material and the long-press fill.
/// </summary>
public class DollyGvrLaserVisual : MonoBehaviour
{
    private const string FillProperty = "_FillAmount";

    public float maxLaserDistance = 20f;
    public Transform reticle;
    public Color laserColor = Color.white;
    public Color laserColorEnd = Color.white;
    public Color HighlightLaserColor = Color.cyan;
    public Color HighlightLaserColorEnd = Color.cyan;

    [System.NonSerialized] public Transform controller;
    [System.NonSerialized] public GvrBaseArmModel ArmModel;

    /// <summary>
    /// These keep the colors as they were at Awake, whatever is later written to laserColor.
    /// </summary>
    public Color CachedLaserColor { get; private set; }
    public Color CachedLaserColorEnd { get; private set; }

    private void Awake()
    {
        CachedLaserColor = laserColor;
        CachedLaserColorEnd = laserColorEnd;
    }

    public void SetDistance(float distance)
    {
        if (reticle != null)
        {
            // The distance is clamped: a hit 35 away with the default max of 20 puts the reticle
            // at z = 20.
            reticle.localPosition = new Vector3(0, 0, Mathf.Min(distance, maxLaserDistance));
        }
    }

    public void SetReticleMaterial(Material material)
    {
        var reticleRenderer = reticle != null ? reticle.GetComponent<Renderer>() : null;
        if (reticleRenderer != null)
        {
            reticleRenderer.sharedMaterial = material;
            // A null material hides the reticle instead of drawing it unshaded.
            reticleRenderer.enabled = material != null;
        }
    }

    public void SetReticleFill(float amount)
    {
        var reticleRenderer = reticle != null ? reticle.GetComponent<Renderer>() : null;
        // A reticle hidden by a null material has nothing to fill, so the call is skipped.
        if (reticleRenderer != null && reticleRenderer.sharedMaterial != null)
        {
            reticleRenderer.material.SetFloat(FillProperty, amount);
        }
    }
}
