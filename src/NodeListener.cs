/*
 * Waits until the app is ready and a node manager exists, then hooks this component's three
 * UnityEvents to each listed node name and fires OnTeleportTo or OnTeleportFrom once to match the
 * current node.
 */
using System.Collections;
using System.Collections.Generic;
using Syritro;
using UnityEngine;
using UnityEngine.Events;
using App = DollyApp;

public class NodeListener : MonoBehaviour
{
    /// <summary>
    /// List of node names that this listener fires from.
    /// </summary>
    public List<string> Nodes = new List<string>();
    
    [HideInInspector]
    public UnityEvent OnPreTeleportTo;
    public UnityEvent OnTeleportTo;
    public UnityEvent OnTeleportFrom;
    
    bool _isRegistered;

    private IEnumerator Start()
    {
        yield return App.IsReady();
        
        while ( !App.Instance.NodeManager )
            yield return null;
        
        App.Instance.NodeManager.AddNodeListener( this );
        _isRegistered = true;

        // If there is no current node yet, the else branch runs, so OnTeleportFrom fires.
        if ( App.Instance.NodeManager.CurrentNode && Nodes.Contains( App.Instance.NodeManager.CurrentNode.name ) )
        {
            OnTeleportTo.Invoke();
        }
        else
        {
            OnTeleportFrom.Invoke();
        }
    }

    private void OnDestroy()
    {
        // The flag stops a destroy that happens before Start finished from trying to unregister.
        if ( _isRegistered && Syritro.App.Instance && App.Instance.NodeManager )
        {
            App.Instance.NodeManager.RemoveNodeListener( this );
            _isRegistered = false;
        }
    }
}
