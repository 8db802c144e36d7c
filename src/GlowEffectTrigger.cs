/*
 * Toggles a glow by rewriting the mesh's shared materials: StartGlow sets them to the first
 * material plus the glow material, and EndGlow to the first material alone; nothing happens
 * without a mesh or a glow material.
 */
using UnityEngine;


[RequireComponent(typeof(Renderer))]
public class GlowEffectTrigger : MonoBehaviour
{
    [SerializeField] Material _glowMaterial;
    [SerializeField] MeshRenderer _mesh;
    
    public void StartGlow()
    {
        if (_mesh == null)
        {
            return;
        }
        
        if (_glowMaterial)
        {
            _mesh.sharedMaterials = new[] {_mesh.sharedMaterial, _glowMaterial};
        }
    }

    public void EndGlow()
    {
        if (_mesh == null)
        {
            return;
        }
        
        if (_glowMaterial)
        {
            _mesh.sharedMaterials = new[] {_mesh.sharedMaterial};
        }
    }
}
