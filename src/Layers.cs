/*
 * Masks built once at startup: the interactable mask is every layer except Default and Ignore
 * Raycast, Menu included.
 */
using UnityEngine;

public static class Layers
{
    public readonly static string[] NonInteractableLayers = new[] { "Default", "Ignore Raycast" };
    public readonly static int InteractableLayerMask  = ~LayerMask.GetMask(NonInteractableLayers);
    public static readonly int MenuMask = LayerMask.GetMask(new string[]{"Menu"});
}
