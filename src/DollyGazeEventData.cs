/*
 * Gaze event payload with a GazeEnter object, a HoverTime that starts at zero, and a list of
 * hovered GameObjects.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public class DollyGazeEventData : BaseEventData
{
    public GameObject GazeEnter { get; set; }
    public float HoverTime { get; set; }
    public List<GameObject> Hovered = new List<GameObject>();

    public DollyGazeEventData(EventSystem eventSystem)
        : base(eventSystem)
    {
        HoverTime = 0.0f;
    }
}
