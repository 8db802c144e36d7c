/*
 * Abstract base holding the serialized DollyGazeUnityEvent Trigger that gaze subclasses invoke.
 */
using UnityEngine;

public abstract class DollyGazeEventTrigger : MonoBehaviour
{
    public DollyGazeUnityEvent Trigger;
}
