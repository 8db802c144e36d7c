/*
 * Merges the textures of a list of EffectsMeshGenerator objects into one atlas so they can share
 * one material and be statically batched. Batch collects each generator's main and multiply
 * textures, reparents the generators under this object and moves them to the TransparentFX layer.
 * It then packs the textures into the atlas and builds a single material with the runtime shader.
 * Each generator is then asked to rewrite its mesh so its UVs point into its atlas rectangles, and
 * the children are combined by StaticBatchingUtility. Start runs Batch once at play time.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

public class EffectsMeshBatcher : MonoBehaviour
{
    [SerializeField]
    private Shader _editorShader;

    [SerializeField]
    private Shader _runtimeShader;

    [SerializeField]
    private List<EffectsMeshGenerator> _effectsMeshes = new List<EffectsMeshGenerator>();

    /// <summary>
    /// Replaced in Start by the TransparentFX layer, so a Batch started from the context menu
    /// before Start uses layer 1.
    /// </summary>
    private int _fxLayer = 1;


    void Start()
    {
        _fxLayer = LayerMask.NameToLayer("TransparentFX");
        Batch();
    }


    [ContextMenu("Batch")]
    public void Batch()
    {

        // One-pixel white fallback used for any material slot that has no texture, so every atlas
        // slot is filled and the indices stay aligned.
        Texture2D whiteTex = new Texture2D(1, 1, TextureFormat.RGBA32, true);
        whiteTex.SetPixels32(new Color32[] { Color.white });

        var combinedTex = new Texture2D(4096, 4096, TextureFormat.ASTC_RGBA_6x6, true);
  
        //Create an array of textures
        var textures = new Texture2D[_effectsMeshes.Count * 2];
        // The texture array holds main textures in its first half and multiply textures in its
        // second half. Example: with 3 meshes it has 6 slots, and mesh 1 uses slot 1 for its main
        // texture and slot 4 for its multiply texture.
        int mainTexID = Shader.PropertyToID("_MainTex");
        int mulTexID = Shader.PropertyToID("_MultiplyTex");

        for (int i = 0; i < _effectsMeshes.Count; ++i)
        {
            var mesh = _effectsMeshes[i];

            //check textures
            var mat = mesh.Renderer.material;

            Syritro.Log.Assert(mat.shader == _editorShader, "Shader must be {0}", _editorShader.name);
            textures[i] = (Texture2D)mesh.Renderer.material.GetTexture(mainTexID) ?? whiteTex;
            textures[_effectsMeshes.Count + i] = (Texture2D)mesh.Renderer.material.GetTexture(mulTexID) ?? whiteTex;

            // Keeps each mesh's world position while making it a child, so the Combine call at the
            // end includes it.
            mesh.transform.SetParent(transform, true);
            mesh.gameObject.layer = _fxLayer;

        }

        //smash them together to compute UV
        var uvs = combinedTex.PackTextures(textures, 0, 1024, true);

        Material combinedMat;
        // A single material shared by every mesh, with the atlas as its main texture.
        combinedMat = new Material(_runtimeShader) { mainTexture = combinedTex };

        //update the mesh
        for (int i = 0; i < _effectsMeshes.Count; ++i)
        {
            try
            {
                // PackTextures returns one rectangle per input texture in the same order, so the
                // same index layout as the texture array applies.
                var uv = uvs[i];
                var uvMul = uvs[_effectsMeshes.Count + i];
                var mesh = _effectsMeshes[i];
                var mat = mesh.Renderer.material;
                // The first argument carries each material's tiling for the main texture (xy) and
                // the multiply texture (zw). The other two arguments carry the atlas scale and
                // offset for each texture.
                mesh.UpdateMesh(
                    new Vector4(mat.mainTextureScale.x, mat.mainTextureScale.y, mat.GetTextureScale(mulTexID).x, mat.GetTextureScale(mulTexID).y),
                    RectToScaleOffset(uv, mat.mainTextureScale, mat.mainTextureOffset),
                    RectToScaleOffset(uvMul, mat.GetTextureScale(mulTexID), mat.GetTextureOffset(mulTexID)));


                mesh.Renderer.sharedMaterial = combinedMat;

            }
            catch (Exception e)
            {
                // Wraps the error so the message names the generator that failed.
                throw new Exception("failed to batch on " + _effectsMeshes[i], e);
            }
        }

        StaticBatchingUtility.Combine(gameObject);
    }

    /// <summary>
    /// Maps a texture's tiling and offset into its atlas rectangle. Example: rect x 0.5, y 0, size
    /// 0.25, with scale (2,1) and offset (0.1,0), gives (0.5, 0.25, 0.525, 0).
    /// </summary>
    private Vector4 RectToScaleOffset(Rect rect, Vector2 origScale, Vector2 origOffset)
    {
        return new Vector4(rect.width * origScale.x, rect.height * origScale.y, rect.x + origOffset.x * rect.width, rect.y + origOffset.y * rect.height);
    }


    [ContextMenu("Find All In Scene")]
    public void FindAll()
    {
        // Replaces the list with every active EffectsMeshGenerator currently in the scene.
        _effectsMeshes.Clear();
        _effectsMeshes.AddRange(FindObjectsOfType<EffectsMeshGenerator>());
    }
}
