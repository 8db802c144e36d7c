/*
 * Forwards each gaze-enter event on this object to its Trigger event.
 */
using UnityEngine;

public class GazeEnterTrigger : DollyGazeEventTrigger, IGazeEnterHandler
{
    public virtual void OnGazeEnter(DollyGazeEventData eventData)
    {
        Trigger.Invoke(eventData);
    }
}
