/*
 * On start, waits for the end of two frames, then assigns the serialized texture as both the
 * custom and the baked texture of the reflection probe on the same GameObject.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

[RequireComponent(typeof(ReflectionProbe))]
public class SetMyProbeMaterial : MonoBehaviour
{
    [SerializeField] private Texture _override;

    private IEnumerator Start()
    {
        ReflectionProbe probe = GetComponent<ReflectionProbe>();
        
        // Wait couple of frames before forceful reset
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        
        Texture tex = _override;
        probe.customBakedTexture = tex;
        probe.bakedTexture = tex;
    }
}
