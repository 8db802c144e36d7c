/*
 * Hides a set of renderers except while the current node's name is in a visible list. Awake
 * disables the renderers first. Start then waits for the app and a node manager, subscribes to its
 * node-change event and applies the current node's visibility. Each later change is judged again
 * from the new node's name. In the editor, validation prunes and deduplicates both lists, and
 * gizmos link renderers to their visible nodes.
 */
using Syritro;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using App = DollyApp;

public class NodeOccluder : MonoBehaviour
{
    [SerializeField]
    List<Renderer> _renderers = new List<Renderer>();

    [SerializeField]
    NodeManager _nodeManager;

    [SerializeField]
    List<string> _visibleNodes = new List<string>();

    private void OnValidate()
    {
        // This is found again on every validation. A manager from another scene is dropped, which
        // leaves Start to take the app's manager instead.
        _nodeManager = FindObjectOfType<NodeManager>();

        // only allow node manager in current scene
        if (_nodeManager && _nodeManager.gameObject.scene != gameObject.scene)
            _nodeManager = null;

        _renderers.RemoveAll( r => r == null );

        // Drops renderers flagged DontSave on themselves or on any ancestor, because such objects
        // are not saved with the scene.
        _renderers.RemoveAll( r =>
        {
            if ( ( r.hideFlags & HideFlags.DontSave ) != 0 )
                return true;

            Transform t = r.transform.parent;
            while ( t != null )
            {
                if ( ( t.hideFlags & HideFlags.DontSave ) != 0 )
                    return true;

                t = t.parent;
            }

            return false;
        } );

        _renderers = new List<Renderer>( _renderers.Distinct() );

        _visibleNodes = new List<string>( _visibleNodes.Distinct() );
    }

    void Awake()
    {
        SetVisibility( false );
    }

    IEnumerator Start()
    {
        // wait for app to be ready
        yield return App.IsReady();

        // wait for node manager to be valid
        while ( _nodeManager == null )
        {
            // Polled once per frame until the app exposes a manager; a reference that is already
            // serialized skips this loop.
            _nodeManager = App.Instance.NodeManager;
            yield return null;
        }

        _nodeManager.OnNodeChange += OnNodeChange;
        SetVisibility( ShouldShow() );
    }

    private void OnDestroy()
    {
        if ( _nodeManager != null )
        {
            _nodeManager.OnNodeChange -= OnNodeChange;
        }
    }

    void OnNodeChange( TeleportNode oldNode, TeleportNode newNode )
    {
        SetVisibility( ShouldShow( newNode.name ) );
    }

    bool ShouldShow()
    {
        // No current node yet means the renderers stay hidden, as Awake left them.
        if( _nodeManager.CurrentNode == null )
            return false;
        
        return ShouldShow(_nodeManager.CurrentNode.name);
    }
    bool ShouldShow( string nodeName )
    {
        if ( _nodeManager == null )
            return false;
        
        return _visibleNodes.Contains( nodeName );
    }

    void SetVisibility( bool show )
    {
        foreach ( Renderer r in _renderers )
        {
            if ( !r )
                continue;

            r.enabled = show;
        }
    }

    void OnDrawGizmosSelected()
    {
        TeleportNode[] nodes = FindObjectsOfType<TeleportNode>();

        foreach ( TeleportNode node in nodes )
        {
            if ( _visibleNodes.Contains( node.name ) )
            {
                foreach ( var r in _renderers )
                {
                    Color prev = Gizmos.color;
                    // Draws orange lines from each renderer to each node whose name is in the
                    // visible list.
                    Gizmos.color = new Color( 1f, 0.5f, 0 );
                    Gizmos.DrawLine( r.transform.position, node.transform.position );
                    Gizmos.color = prev;
                }
            }
        }
    }
}
