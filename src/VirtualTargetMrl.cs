/*
 * Animates this object's skinned mesh material: coroutines fade the "_Opacity" property in or out
 * over a given time and switch the glitch flags on for a timed span, while SetDistortion toggles
 * the glitch flags and distortion texture at once.
 */
using UnityEngine;
using System.Collections;

public class VirtualTargetMrl : MonoBehaviour
{
  public Texture DistortionTexture;
  public SkinnedMeshRenderer CurrentRenderer;

  public void StartFadeIn(float time) {
    StartCoroutine(StartFadeInCR(time));
  }
  
  IEnumerator StartFadeInCR(float time) {
    float spentTime = 0.0f;
    while (spentTime < time) {
      // Example: time 2 s with 0.5 s frames writes 0, 0.25, 0.5 and 0.75; a time of zero or less
      // writes nothing.
      CurrentRenderer.material.SetFloat("_Opacity", spentTime / time);
      spentTime += Time.deltaTime;
      yield return null;
    }
  }

  public void SetDistortion(bool on) {
    CurrentRenderer.material.SetTexture("_MainTex", on ? DistortionTexture : null);
    CurrentRenderer.material.SetFloat("_VertexGlitchON", on ? 1 : 0);
    CurrentRenderer.material.SetFloat("_ColorGlitchON", on ? 1 : 0);
  }

  public void StartDistortion(float time) {
    StartCoroutine(StartDistortionCR(time));
  }
  
  IEnumerator StartDistortionCR(float time) {
    float spentTime = 0.0f;
    CurrentRenderer.material.SetFloat("_VertexGlitchON", 1.0f);
    CurrentRenderer.material.SetFloat("_ColorGlitchON", 1.0f);
    // The glitch flags stay on for the given seconds, then both are cleared.
    yield return new WaitForSeconds(time);
    CurrentRenderer.material.SetFloat("_VertexGlitchON", 0.0f);
    CurrentRenderer.material.SetFloat("_ColorGlitchON", 0.0f);
  }

  public void StartFadeOut(float time) {
    StartCoroutine(StartFadeOutCR(time));
  }

  IEnumerator StartFadeOutCR(float time) {
    float spentTime = 0.0f;
    while (spentTime < time) {
      // Mirrors the fade-in: time 2 s with 0.5 s frames writes 1, 0.75, 0.5 and 0.25.
      CurrentRenderer.material.SetFloat("_Opacity", 1.0f - (spentTime / time));
      spentTime += Time.deltaTime;
      yield return null;
    }
  }

  public void PlayWwiseEvent(AnimationEvent inEvent) {
  }
}
