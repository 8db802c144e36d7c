using JetBrains.Annotations;
using System;
using System.Collections;
using System.Collections.Generic;
using Syritro;
using UnityEngine;
using App = DollyApp;

/// <summary>
/// Manager object that handles teleporting between nodes.
/// </summary>
public class NodeManager : MonoBehaviour
{
    /// <summary>
    /// The name of the node that should become the current node when this manager starts.
    /// </summary>
    public string StartingNodeName;

    /// <summary>
    /// The node the player is currently in.
    /// </summary>
    /// <value>The current node.</value>
    public TeleportNode CurrentNode { get; private set; }

    /// <summary>
    /// Keyed by node name; filled in OnEnable from the serialized list and by AddNodeListener,
    /// which creates entries for names that have none.
    /// </summary>
    private readonly Dictionary<string, TeleportNodeEvents> _nodeEvents = new Dictionary<string, TeleportNodeEvents>();
    /// <summary>
    /// Keyed by the node's GameObject name. UnregisterNode removes the key, so lookups fail for
    /// unregistered names.
    /// </summary>
    private readonly Dictionary<string, TeleportNode> _nodes = new Dictionary<string, TeleportNode>();
    /// <summary>
    /// Names passed to DisableNode before their node registered; RegisterNode applies and removes
    /// them.
    /// </summary>
    [SerializeField] private List<string> _disableOnRegister = new List<string>();

    /// <summary>
    /// Boolean for tracking when the starting node has teleported to this manager's complete.
    /// </summary>
    [System.NonSerialized] private bool _startingNodeComplete = false;
    [UnityEngine.SerializeField, HideInInspector] private List<TeleportNodeEvents> _eventList;

    /// <summary>
    /// Event for notifying listeners when this manager has changed nodes.
    /// <para>(old, new)</para>
    /// </summary>
    public event Action<TeleportNode, TeleportNode> OnNodeChange;
    
    /// <summary>
    /// Runs before OnEnable, so every serialized event asset is initialised before it goes into
    /// _nodeEvents.
    /// </summary>
    private void Awake()
    {
        if( _eventList == null)
            return;

        foreach ( TeleportNodeEvents teleportNodeEvent in _eventList )
        {
            teleportNodeEvent.Init();
        }
    }
    
    IEnumerator Start()
    {
        // App.Instance is not used until the app reports ready.
        yield return StartCoroutine( App.IsReady() );
        
        // Only one manager per scene is expected; a second one overwrites the global reference
        // after logging.
        Log.Assert( App.Instance.NodeManager == this || App.Instance.NodeManager == null, "Multiple node managers exist in the scene!" );
        App.Instance.NodeManager = this;
        
        // Waits out any fade already playing so the start teleport does not begin mid-transition.
        while ( App.Instance.Player.PlayerFader.FadeAnimator.IsInTransition( 0 ) )
            yield return null;
        
        // Covers a starting node that registered before this manager became ready; RegisterNode
        // covers one that registers later.
        CheckForTeleToStartNode();

        App.Instance.ToolStack.ToolEnabled += OnToolEnabled;
    }

    private void OnEnable()
    {
        if( _eventList == null)
            return;

        foreach ( TeleportNodeEvents teleportNodeEvent in _eventList )
        {
            // Add throws on a duplicate name, either two assets with the same NodeName or a
            // re-enable without the dictionary being cleared.
            _nodeEvents.Add( teleportNodeEvent.NodeName, teleportNodeEvent );
        }
    }

    private void OnDestroy()
    {
        // Only nodes are cleared; event entries stay in _nodeEvents.
        _nodes.Clear();

        if ( App.Instance != null )
        App.Instance.ToolStack.ToolEnabled -= OnToolEnabled;

        // Clears the global reference only if it still points at this manager, so a newer manager
        // is left alone.
        if( App.Instance && App.Instance.NodeManager == this)
            App.Instance.NodeManager = null;
    }

    /// <summary>
    /// Callback for when a tool is enabled.
    /// </summary>
    /// <param name="tool">Tool that was enabled.</param>
    private void OnToolEnabled( PlayerTool tool )
    {
        // Tools enabled while no node is current, or at a node with no events, are ignored.
        if( CurrentNode == null || !_nodeEvents.ContainsKey( CurrentNode.name ) )
            return;

        TeleportNodeEvents teleportNodeEvents = _nodeEvents[CurrentNode.name];
        if ( teleportNodeEvents )
            teleportNodeEvents.OnToolEnabledAtNode( tool );
    }

    /// <summary>
    /// Whether or not a node has been registered under the given name.
    /// </summary>
    /// <param name="name">Name of the node to check.</param>
    /// <returns>True if this manager is aware of a node with the given name.</returns>
    public bool IsNodeAvailable( string name ) => _nodes.ContainsKey( name );

    /// <summary>
    /// Enables (activates) the game object for a TeleportNode by name.
    /// </summary>
    /// <param name="nodeName">Name of the node.</param>
    [UsedImplicitly]
    public void EnableNode( string nodeName )
    {
        // A name that never registered is skipped; unlike DisableNode, nothing is deferred.
        _nodes.TryGetValue( nodeName, out TeleportNode node );
        if( node )
            node.gameObject.SetActive( true );
    }
    
    /// <summary>
    /// Enables or disables every non-null neighbour of the named node; the parent node itself is
    /// left unchanged.
    /// </summary>
    public void ToggleAllNeighbouringNodes( string parentNodeName, bool enable )
    {
        _nodes.TryGetValue( parentNodeName, out TeleportNode node );
        
        if(!node)
            return;

        foreach ( TeleportNode neighbour in node.NeighboringNodes )
        {
            if(neighbour == null)
                continue;
            
            if(enable)
                EnableNode( neighbour.name );
            else
                DisableNode( neighbour.name );
        }
    }

    /// <summary>
    /// Disables (deactivates) the game object for a TeleportNode by name.
    /// </summary>
    /// <param name="nodeName">Name of the node.</param>
    [UsedImplicitly]
    public void DisableNode( string nodeName )
    {
        // An unknown name is queued and disabled when that node later registers.
        if ( !_nodes.TryGetValue( nodeName, out TeleportNode node ) )
        {
            _disableOnRegister.Add( nodeName );
            return;
        }
        if( node )
            node.gameObject.SetActive( false );
    }

    /// <summary>
    /// Registers a node with this manager using it's name given at creation.
    /// </summary>
    /// <param name="node">Node to register.</param>
    public void RegisterNode( TeleportNode node )
    {
        // Re-registering the same name replaces the earlier node.
        _nodes[node.name] = node;

        // The first registration of the starting node triggers the initial teleport; later ones
        // are ignored once _startingNodeComplete is set.
        if ( node.name == StartingNodeName )
            CheckForTeleToStartNode();

        // Disabling here can deactivate the node just registered, including the starting node
        // right after its teleport began.
        if ( _disableOnRegister.Contains( node.name ) )
        {
            DisableNode( node.name );
            _disableOnRegister.Remove( node.name );
        }
    }

    /// <summary>
    /// Removes a given node from this manager (if it exists).
    /// </summary>
    /// <param name="node">Node to remove.</param>
    public void UnregisterNode( TeleportNode node)
    {
        _nodes.Remove( node.name );
    }

    /// <summary>
    /// Gets a TeleportNode for a name.
    /// </summary>
    /// <param name="nodeName">Name of the node.</param>
    /// <param name="node">Node info for the given name.</param>
    /// <returns>True if a node with the given name is found.</returns>
    public bool GetNodeByName( string nodeName, out TeleportNode node )
    {
        node = null;
        // Null or empty names return false without touching the dictionary.
        return !string.IsNullOrEmpty( nodeName ) && _nodes.TryGetValue( nodeName, out node );
    }

    public void AddToggleCollider( ToggleNodeColliderData toggleNodeColliderData )
    {
        if( toggleNodeColliderData == null )
            return;
        
        // Throws if no events exist for the node name.
        TeleportNodeEvents nodeEvent = _nodeEvents[toggleNodeColliderData.nodeName];
        if (nodeEvent)
        {
            nodeEvent.AddToToggles(toggleNodeColliderData.collider);
            // A collider added while the player is already at its node is switched on at once,
            // because that node's teleport-to has already run.
            if ( CurrentNode != null && CurrentNode.name == toggleNodeColliderData.nodeName )
                toggleNodeColliderData.collider.enabled = true;
        }
    }

    public void RemoveToggleCollider( ToggleNodeColliderData toggleNodeColliderData )
    {
        if( toggleNodeColliderData == null )
            return;
        
        TeleportNodeEvents nodeEvent = _nodeEvents[toggleNodeColliderData.nodeName];
        if ( nodeEvent )
        {
            nodeEvent.RemoveFromToggles(toggleNodeColliderData.collider);
        }
    }

    public void AddToggleInteractionTag( InteractionTag interactionTag, string nodeName )
    {
        if( interactionTag == null )
            return;
        
        TeleportNodeEvents nodeEvent = _nodeEvents[nodeName];
        if (nodeEvent)
        {
            nodeEvent.AddTagToToggles(interactionTag);
        }
    }

    public void RemoveToggleInteractionTag( InteractionTag interactionTag, string nodeName )
    {
        if( interactionTag == null )
            return;
        
        TeleportNodeEvents nodeEvent = _nodeEvents[nodeName];
        if ( nodeEvent )
        {
            nodeEvent.RemoveTagFromToggles( interactionTag );
        }
    }

    /// <summary>
    /// A check for moving the player to the starting node.
    /// <para>This method will look for a node that has the name of the StartingNodeName variable. If it is found,
    /// the player will be teleported to it's node and this method will not be called again.</para>
    /// </summary>
    private void CheckForTeleToStartNode()
    {
        // Runs at most once. The flag is set only after a successful lookup, so later calls keep
        // retrying until the starting node exists.
        if ( !_startingNodeComplete && !string.IsNullOrEmpty(StartingNodeName) && _nodes.TryGetValue( StartingNodeName, out TeleportNode node ))
        {
            Teleport( node,null, null, node.transform );
            _startingNodeComplete = true;
        }
    }

    /// <summary>
    /// Unknown names finish at once and onMoveComplete is never called.
    /// </summary>
    public IEnumerator MoveRoutine( string nodeName, Action onMoveComplete = null, Transform overrideTransform = null )
    {
        TeleportNode node;
        if ( GetNodeByName( nodeName, out node ) )
        {
            yield return StartCoroutine( MoveRoutine(node, onMoveComplete, overrideTransform ) );
        }
    }

    /// <summary>
    /// Moves without a fade: the position is set first, then the node loads, then the callback
    /// runs. CurrentNode and the node events are not updated.
    /// </summary>
    public IEnumerator MoveRoutine( TeleportNode node, Action onMoveComplete = null, Transform overrideTransform = null )
    {
        Transform targetTransform = node.transform;
        if( overrideTransform )
            targetTransform = overrideTransform;
        App.Instance.Player.Move( targetTransform.position, targetTransform.rotation );
        yield return node.LoadNode();
        onMoveComplete?.Invoke();
    }

    /// <summary>
    /// Teleports the player to a given node (if it exists).
    /// </summary>
    /// <param name="nodeName">Name of the node to teleport to.</param>
    /// <param name="onMove">Callback for when the player has teleported.</param>
    /// <param name="onTeleportComplete">Callback for when the player has teleported, the node has loaded, and the fade-in is complete.</param>
    /// <param name="overrideTransform">Optional transform that overrides the nodes world position and rotation.</param>
    /// <returns>True if a node with the given name could be found.</returns>
    public bool Teleport( string nodeName, Action onMove = null, Action onTeleportComplete = null, Transform overrideTransform = null )
    {
        TeleportNode node;

        if ( !string.IsNullOrEmpty( nodeName ) && _nodes.TryGetValue( nodeName, out node ) )
        {
            Teleport( node, onMove, onTeleportComplete, overrideTransform );
            return true;
        }
        return false;
    }

    /// <summary>
    /// Teleports the player to a given node.
    /// </summary>
    /// <param name="node">Node to teleport to.</param>
    /// <param name="onMove">Callback for when the player has teleported.</param>
    /// <param name="onTeleportComplete">Callback for when the player has teleported, the node has loaded, and the fade-in is complete.</param>
    /// <param name="overrideTransform">Optional transform that overrides the nodes world position and rotation.</param>
    public Coroutine Teleport( TeleportNode node, Action onMove = null, Action onTeleportComplete = null, Transform overrideTransform = null )
    {
        // Runs at the midpoint of the fade, so onMove fires before the node switch and its
        // teleport events.
        Action onFadeToComplete = () =>
        {
            onMove?.Invoke();
            OnFadeIn( node );
        };
        
        Transform targetTransform = node.transform;
        if( overrideTransform )
            return App.Instance.Player.Teleport( overrideTransform.position, overrideTransform.rotation, onFadeToComplete, node.LoadNode(), onTeleportComplete );

        return App.Instance.Player.Teleport( targetTransform.position, onFadeToComplete, node.LoadNode(), onTeleportComplete );
    }

    /// <summary>
    /// Teleports the player to a given node.
    /// </summary>
    /// <param name="nodeName">Name of the node to teleport to.</param>
    /// <param name="overrideTransform">Optional transform that overrides the node world position and rotation.</param>
    public IEnumerator TeleportRoutine( string nodeName, Transform overrideTransform = null )
    {
        TeleportNode node;
        if ( GetNodeByName( nodeName, out node ) )
        {
            // Waits on the player's teleport coroutine, so the routine ends only when that
            // coroutine has finished.
            yield return Teleport( node,null, null, overrideTransform );
        }
    }

    public IEnumerator TeleportRoutine( TeleportNode node, Transform overrideTransform = null )
    {
        yield return Teleport( node,null, null, overrideTransform );
    }

    /// <summary>
    /// Teleports the player to a given node and orientates them to look at the target transform.
    /// </summary>
    /// <param name="nodeName">Name of the node to teleport to.</param>
    /// <param name="targetTransform">Transform to look at.</param>
    public IEnumerator TeleportAndLookAtRoutine( string nodeName, Transform targetTransform )
    {
        TeleportNode node;
        if ( GetNodeByName( nodeName, out node ) )
            yield return Teleport( node, () =>
            {
                // Runs inside the fade midpoint callback, so the player is turned while the screen
                // is dark and before the node change.
                App.Instance.Player.LookAt( targetTransform );
            } );
    }

    public IEnumerator TeleportAndLookAtRoutine( TeleportNode node, Transform targetTransform )
    {
        yield return Teleport( node, () =>
        {
            App.Instance.Player.LookAt( targetTransform );
        } );
    }

    /// <summary>
    /// Internal method for finishing the player's teleport to the current node.
    /// </summary>
    private void OnFadeIn( TeleportNode node )
    {
        if ( CurrentNode != null )
        {
            CurrentNode.OnTeleportFrom();

            TeleportNodeEvents fromNodeEvents;
            if ( _nodeEvents.TryGetValue( CurrentNode.name, out fromNodeEvents ) )
            {
                fromNodeEvents.OnTeleportFrom();
            }
        }

        OnNodeChange?.Invoke( CurrentNode, node );
        CurrentNode = node;
        CurrentNode.OnTeleportTo();
        
        TeleportNodeEvents toNodeEvents;
        if ( _nodeEvents.TryGetValue( CurrentNode.name, out toNodeEvents ) )
        {
            toNodeEvents.OnTeleportTo();
        }
    }

    /// <summary>
    /// A listener can register before any events asset exists for a node; an empty instance is
    /// created so its handlers have somewhere to attach.
    /// </summary>
    public void AddNodeListener( NodeListener listener )
    {
        foreach ( string nodeName in listener.Nodes )
        {
            TeleportNodeEvents nodeEvents;
            if ( !_nodeEvents.TryGetValue( nodeName, out nodeEvents ) )
            {
                nodeEvents = TeleportNodeEvents.CreateInstance<TeleportNodeEvents>();
                _nodeEvents.Add( nodeName, nodeEvents );
            }

            nodeEvents.PreTeleportTo.AddListener( listener.OnPreTeleportTo.Invoke );
            nodeEvents.TeleportTo.AddListener( listener.OnTeleportTo.Invoke );
            nodeEvents.TeleportFrom.AddListener( listener.OnTeleportFrom.Invoke );
        }
    }

    public void RemoveNodeListener( NodeListener listener )
    {
        foreach ( string nodeName in listener.Nodes )
        {
            TeleportNodeEvents nodeEvents;
            if ( !_nodeEvents.TryGetValue( nodeName, out nodeEvents ) )
                continue;

            // Each handler is added and removed as a method group bound to the listener's
            // UnityEvent Invoke, so removal finds the handlers AddNodeListener attached.
            nodeEvents.PreTeleportTo.RemoveListener( listener.OnPreTeleportTo.Invoke );
            nodeEvents.TeleportTo.RemoveListener( listener.OnTeleportTo.Invoke );
            nodeEvents.TeleportFrom.RemoveListener( listener.OnTeleportFrom.Invoke );
        }
    }
}
