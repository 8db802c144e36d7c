/*
 * Relays a named event to the assigned NodeCanvas graph owner; with no target set the call does
 * nothing.
 */
using NodeCanvas.Framework;
using UnityEngine;

public class FsmEventReciever : MonoBehaviour {
    [SerializeField]
    private GraphOwner _target;

    //---- Properties
    public GraphOwner Target { get { return _target; } set { _target = value; } }

    public void SendEvent(string eventName) {
        if (_target) {
            _target.SendEvent( eventName );
        }
    }
}
