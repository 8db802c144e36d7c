/*
 * Base class for timeline-driven builds. It reports zero length and does nothing on start, stop or
 * time update unless a subclass overrides these members. The scrub methods raise UnityEvents that
 * are wired up in the inspector.
 */
using UnityEngine;
using UnityEngine.Events;

public class EsperBuildContainer : MonoBehaviour {

    [SerializeField]
    protected UnityEvent _scrubEnabled;

    [SerializeField]
    protected UnityEvent _scrubDisabled;

    public virtual float PlayLength {
        get { return 0.0f; }
    }
    public virtual void StopEsper()
    {

    }

    public virtual void StartEsper()
    {

    }

    public void OnScrubEnabled() {
        _scrubEnabled.Invoke();
    }

    public void OnScrubDisabled() {
        _scrubDisabled.Invoke();
    }

    public virtual void UpdateTime(float time, float timeScale) {

    }
}
