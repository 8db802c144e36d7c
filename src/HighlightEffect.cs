/*
 * Swaps the renderer to a hover material on pointer enter and restores the original on exit.
 * Reading material creates a per-renderer instance. Exit takes that instance before restoring and
 * destroys it, so the copies don't pile up.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Serialization;

[RequireComponent(typeof(Renderer))]
public class HighlightEffect : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    private Material _originalMaterial = null;

    [SerializeField] private Material _hoveredMaterial = null;

    private Renderer _renderer = null;

    private void Awake()
    {
        _renderer = GetComponent<Renderer>();
        _originalMaterial = _renderer.sharedMaterial;
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        _renderer.sharedMaterial = _hoveredMaterial;
        // The hover material takes the original texture, so the object keeps its look while
        // highlighted.
        _renderer.material.mainTexture = _originalMaterial.mainTexture;
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        Material hoverCopy = _renderer.material;
        _renderer.sharedMaterial = _originalMaterial;
        Destroy(hoverCopy);
    }
}
