using UnityEngine;

/// <summary>
/// Plays back an Esper container. The time is kept between 0 and the container's length and, as an
/// animation samples its time after the frame's scripts, handed on once a frame with the time
/// scale to the EsperBuildContainer on TargetObject and to the EsperSoundContainers under it.
/// </summary>
public class PlaybackAnimation : MonoBehaviour
{
    public GameObject TargetObject;
    public float TimeScale;

    private float _animationTime;
    private bool _timeSet;

    public float AnimationTime
    {
        get { return _animationTime; }
        set
        {
            _animationTime = Mathf.Clamp(value, 0f, AnimationLength);
            _timeSet = true;
        }
    }

    public float AnimationLength
    {
        get { return Container != null ? Container.PlayLength : 0f; }
    }

    private EsperBuildContainer Container
    {
        get { return TargetObject != null ? TargetObject.GetComponent<EsperBuildContainer>() : null; }
    }

    private void LateUpdate()
    {
        if (!_timeSet || TargetObject == null)
        {
            return;
        }

        _timeSet = false;
        var container = Container;
        if (container != null)
        {
            container.UpdateTime(_animationTime, TimeScale);
        }

        foreach (var sound in TargetObject.GetComponentsInChildren<EsperSoundContainer>())
        {
            sound.UpdateTime(_animationTime, TimeScale);
        }
    }
}
