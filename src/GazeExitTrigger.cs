/*
 * Forwards each gaze-exit event on this object to its Trigger event.
 */
using UnityEngine;

public class GazeExitTrigger : DollyGazeEventTrigger, IGazeExitHandler
{
    public virtual void OnGazeExit(DollyGazeEventData eventData)
    {
        Trigger.Invoke(eventData);
    }
}
