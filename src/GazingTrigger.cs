/*
 * On each gazing callback, invokes Trigger once HoverTime reaches _gazeTime and ignores earlier
 * callbacks.
 */
using UnityEngine;

public class GazingTrigger : DollyGazeEventTrigger, IGazingHandler
{
    public float _gazeTime;

    public virtual void OnGazing(DollyGazeEventData eventData)
    {
        if (eventData.HoverTime >= _gazeTime)
        {
            Trigger.Invoke(eventData);
        }
    }
}
