/*
 * Fades a full-view quad in and out through an Animator and chains those fades into sequences.
 * Every public entry point goes through StartQueuedCoroutine, which makes each new routine wait
 * for the one queued before it, so fades run in call order. Fade covers the screen, runs an
 * optional routine while covered, then uncovers it; DamageFade does the same with a swapped
 * material. The out-of-bounds pair drives a separate animator bool with a fixed 0.3 s duration.
 * Raycast input is switched off when a fade to visible starts and back on when a fade to invisible
 * ends.
 */
using System;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using Syritro;

public class PlayerFader : MonoBehaviour
{
    const string _visibleParam = "Visible";
    const string _outOfBoundsParam = "OutOfBounds";

    const string _fadeToVisibleSpeedParam = "FadeToVisibleSpeed";
    const string _fadeToInvisibleSpeedParam = "FadeToInvisibleSpeed";

    const string _visibleStateName = "Visible";
    const string _invisibleStateName = "Invisible";

    const float _outOfBoundsFadeDuration = 0.3f;

    /// <summary>
    /// Length of the fade clips in seconds. A requested duration becomes an animator speed as
    /// _clipLength / time.
    /// </summary>
    const float _clipLength = 0.5f;

    [SerializeField]
    private TextMeshPro _text;

    [Tooltip("The animator for the fader quad")]
    public Animator FadeAnimator;

    [Tooltip("The length of the fade to visible")]
    public float DefaultFadeToVisibleTime = _clipLength;

    [Tooltip("The length of the fade to invisible")]
    public float DefaultFadeToInvisibleTime = _clipLength;

    public float DefaultWaitForLoadTime = _clipLength * 0.7f;

    [SerializeField]
    private Renderer _fadeRenderer;
    [SerializeField]
    private Material _defaultMaterial;
    [SerializeField]
    private Material _damageMaterial;

    /// <summary>
    /// Handle of the most recently queued routine; the next queued routine waits on it.
    /// </summary>
    private Coroutine _lastCoroutine;

    public void SetText(string text)
    {
        _text.text = text;
        // Fires ShowText on every call, including the null text sent by ClearOutOfBounds.
        FadeAnimator.SetTrigger("ShowText");
    }

    public Coroutine Fade(Action onFadeInComplete = null, IEnumerator whileFaded = null,
        Action onFadeOutComplete = null)
    {
        return StartQueuedCoroutine(FadeRoutine(onFadeInComplete, whileFaded, onFadeOutComplete));
    }

    public Coroutine DamageFade(float time)
    {
        return StartQueuedCoroutine(DamageFadeRoutine(time));
    }

    IEnumerator DamageFadeRoutine(float time)
    {
        // The default material is restored only after both halves of the damage fade finish.
        _fadeRenderer.sharedMaterial = _damageMaterial;
        yield return StartCoroutine(FadeToVisibleRoutine(overrideFadeTime: time));
        yield return StartCoroutine(FadeToInvisibleRoutine(overrideFadeTime: time));
        _fadeRenderer.sharedMaterial = _defaultMaterial;
    }

    public void FadeToVisible(Action onFadeInComplete = null, float? overrideFadeInTime = null)
    {
        StartQueuedCoroutine(FadeToVisibleRoutine(onFadeInComplete, overrideFadeInTime));
    }

    public void FadeToInvisible(Action onFadeComplete = null, float? overrideFadeTime = null)
    {
        StartQueuedCoroutine(FadeToInvisibleRoutine(onFadeComplete, overrideFadeTime));
    }

    public void FadeOutOfBounds(string warningText)
    {
        SetText(warningText);
        // Out-of-bounds fades set their own animator bool rather than Visible, and they take 0.3 s
        // each way.
        StartQueuedCoroutine(FadeToVisibleRoutine(overrideFadeTime: _outOfBoundsFadeDuration,
            param: _outOfBoundsParam));
    }

    public void ClearOutOfBounds()
    {
        SetText(null);
        StartQueuedCoroutine(FadeToInvisibleRoutine(overrideFadeTime: _outOfBoundsFadeDuration,
            param: _outOfBoundsParam));
    }

    IEnumerator FadeRoutine(Action onFadeToVisibleComplete, IEnumerator whileFaded, Action onFadeToInvisibleComplete)
    {
        // Each step is yielded, so whileFaded starts only once the screen is fully covered, and
        // the fade back starts only after whileFaded finishes.
        yield return StartCoroutine(FadeToVisibleRoutine(onFadeToVisibleComplete));
        if (whileFaded != null)
            yield return StartCoroutine(whileFaded);
        yield return StartCoroutine(FadeToInvisibleRoutine(onFadeToInvisibleComplete));

    }

    IEnumerator FadeToVisibleRoutine(Action onComplete = null, float? overrideFadeTime = null, string param = _visibleParam)
    {
        FadeAnimator.enabled = true;
        App_Base<DollyApp>.Instance.InputModule.Impl.RayCastEventsEnabled = false;
        FadeAnimator.SetBool(param, true);

        if (overrideFadeTime != null)
        {
            // A near-zero duration jumps to the end of the Visible state instead of dividing by
            // it. Otherwise the speed is _clipLength / time; for example, 0.5 / 0.3 ≈ 1.67, so the
            // 0.5 s clip plays in 0.3 s.
            if (overrideFadeTime.Value < float.Epsilon)
                FadeAnimator.Play(_visibleStateName, 0, 1.0f);
            else
                FadeAnimator.SetFloat(_fadeToVisibleSpeedParam, _clipLength / overrideFadeTime.Value);
        }
        else
        {
            FadeAnimator.SetFloat(_fadeToVisibleSpeedParam, _clipLength / DefaultFadeToVisibleTime);
        }

        // Waits until the animator settles. Frames in transition are skipped, and a new state's
        // hash is recorded on its first settled frame. Only a later frame in that same state with
        // normalizedTime at or past 1 ends the wait, so at least two settled frames are needed.
        int stateHash = 0;
        while (true)
        {
            yield return null;
            if (FadeAnimator.IsInTransition(0))
                continue;

            if (stateHash != FadeAnimator.GetCurrentAnimatorStateInfo(0).fullPathHash)
            {
                stateHash = FadeAnimator.GetCurrentAnimatorStateInfo(0).fullPathHash;
            }
            else if (FadeAnimator.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1.0f)
            {
                break;
            }
        }

        yield return null;

        // the motivation here is that we get one final frame with fade invisible
        if (onComplete != null)
            onComplete();

        // The animator runs only while a fade routine is active.
        FadeAnimator.enabled = false;
    }

    IEnumerator FadeToInvisibleRoutine(Action onComplete = null,
    float? overrideFadeTime = null, string param = _visibleParam)
    {
        FadeAnimator.enabled = true;

        if (overrideFadeTime != null)
        {
            // A near-zero time jumps straight to the end of the Invisible state, avoiding a divide
            // by zero.
            if (overrideFadeTime.Value < float.Epsilon)
                FadeAnimator.Play(_invisibleStateName, 0, 1.0f);
            else
                FadeAnimator.SetFloat(_fadeToInvisibleSpeedParam, _clipLength / overrideFadeTime.Value);
        }
        else
            FadeAnimator.SetFloat(_fadeToInvisibleSpeedParam, _clipLength / DefaultFadeToInvisibleTime);

        FadeAnimator.SetBool(param, false);

        // The callback runs as soon as the bool is cleared, before the fade back plays out.
        if (onComplete != null)
            onComplete();

        int stateHash = 0;
        while (true)
        {
            yield return null;
            if (FadeAnimator.IsInTransition(0))
                continue;

            if (stateHash != FadeAnimator.GetCurrentAnimatorStateInfo(0).fullPathHash)
            {
                stateHash = FadeAnimator.GetCurrentAnimatorStateInfo(0).fullPathHash;
            }
            else if (FadeAnimator.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1.0f)
            {
                break;
            }
        }

        yield return null;

        // Turns back on the raycast input that the fade to visible switched off.
        App_Base<DollyApp>.Instance.InputModule.Impl.RayCastEventsEnabled = true;
        FadeAnimator.enabled = false;
    }

    private Coroutine StartQueuedCoroutine(IEnumerator routine)
    {
        // Each wrapper captures the previous handle as its blocker before _lastCoroutine is
        // replaced, which forms a chain. The returned handle completes when this routine finishes,
        // which is after all earlier queued routines.
        _lastCoroutine = StartCoroutine(StartCoroutineAfter(routine, _lastCoroutine));
        return _lastCoroutine;
    }

    IEnumerator StartCoroutineAfter(IEnumerator iter, Coroutine blocker)
    {
        if (blocker != null)
            yield return blocker;
        yield return StartCoroutine(iter);
    }
}
