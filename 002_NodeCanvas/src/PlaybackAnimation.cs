using UnityEngine;

/// <summary>
/// Plays back an Esper container: setting the time hands it, with the time scale, to the
/// EsperBuildContainer on TargetObject.
/// </summary>
public class PlaybackAnimation : MonoBehaviour
{
    public GameObject TargetObject;
    public float TimeScale = 1f;

    private float _animationTime;

    public float AnimationTime
    {
        get { return _animationTime; }
        set
        {
            _animationTime = value;
            var container = Container;
            if (container != null)
            {
                container.UpdateTime(value, TimeScale);
            }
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
}
