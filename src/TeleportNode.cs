/*
 * A clickable point the player can teleport to. It registers with the app's NodeManager, creating
 * one with this node as the start if none exists, and forwards clicks to it. Arriving disables its
 * own collider and enables the colliders in its toggle list, and leaving disables those again. Two
 * lazily created particle systems show the hover and idle states, and pointer enter and exit swap
 * between them.
 */
using JetBrains.Annotations;
using System;
using System.Collections;
using System.Collections.Generic;
using Syritro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

[RequireComponent(typeof(TooltipObject), typeof(Collider))]
public class TeleportNode : MonoBehaviour, IPointerClickHandler, ISerializationCallbackReceiver, IPointerEnterHandler, IPointerExitHandler
{
    private const string tooltipKey = "tooltip_walk";
	/// <summary>
	/// Added to minus the player's default height; with a default height of 1.6, the particles sit
	/// 1.55 below the node.
	/// </summary>
	private const float NodeParticleOffset = 0.05f;
	public UnityEvent TeleportTo;
	public UnityEvent TeleportFrom;

	[SerializeField]
	private Collider _collider;
	/// <summary>
	/// Any colliders here that belong to TeleportNodes also define the neighbour list.
	/// </summary>
	[SerializeField]
	private List<Collider> _colliderToggles;

    /// <summary>
    /// Derived data, rebuilt in OnBeforeSerialize.
    /// </summary>
    [SerializeField]
    [HideInInspector]
    private List<TeleportNode> _neighboringNodes;

	[SerializeField]
	private bool _overrideParticlePosition;
	[SerializeField]
	private float _overrideParticlePositionOffset;
	[SerializeField]
	private ParticleSystem _hoverParticlesPrefab;
	[NonSerialized]
	private ParticleSystem _hoverParticles;
	[SerializeField]
	private ParticleSystem _nonHoverParticlesPrefab;
	[NonSerialized]
	private ParticleSystem _nonHoverParticles;

	/// <summary>
	/// Created on first access as a child of this node, so a caller that only tests the property
	/// still instantiates it; returns null when no prefab is assigned.
	/// </summary>
	private ParticleSystem HoverParticles
	{
		get
		{
			if ( _hoverParticles == null && _hoverParticlesPrefab )
			{
				_hoverParticles = Instantiate( _hoverParticlesPrefab, transform );
				float offset = NodeParticleOffset - App_Base<DollyApp>.Instance.Player.DefaultPosition.y;
				if ( _overrideParticlePosition )
				{
					offset += _overrideParticlePositionOffset;
				}

				_hoverParticles.transform.localPosition = new Vector3(0, offset, 0);
			}

			return _hoverParticles;
		}
	}

	private ParticleSystem NonHoverParticles
	{
		get
		{
			if ( _nonHoverParticles == null && _nonHoverParticlesPrefab )
			{
				_nonHoverParticles = Instantiate( _nonHoverParticlesPrefab, transform );
				float offset = NodeParticleOffset - App_Base<DollyApp>.Instance.Player.DefaultPosition.y;
				if ( _overrideParticlePosition )
				{
					offset += _overrideParticlePositionOffset;
				}

				_nonHoverParticles.transform.localPosition = new Vector3(0, offset, 0);
			}

			return _nonHoverParticles;
		}
	}

    /// <summary>
    /// Returns a copy, so callers cannot change the stored list.
    /// </summary>
    public List<TeleportNode> NeighboringNodes { get { return new List<TeleportNode>( _neighboringNodes ); } }

    /// <summary>
    /// Registration happens at least one frame after the app reports ready.
    /// </summary>
    private IEnumerator Start()
    {
        yield return App.IsReady();
        yield return null;

        if( !App_Base<DollyApp>.Instance.NodeManager )
        {
            Log.Error( Tag.Default, "No Node Manager Found.  Generating..." );
            GameObject nodeManager = new GameObject( "AutoGenNodeManager" );
            App_Base<DollyApp>.Instance.NodeManager = nodeManager.AddComponent<NodeManager>();
            // The first node that finds no manager becomes the generated manager's starting node.
            App_Base<DollyApp>.Instance.NodeManager.StartingNodeName = name;
        }

        App_Base<DollyApp>.Instance.NodeManager.RegisterNode( this );
    }

    private void OnDestroy()
    {
        // Unity's object test skips an app or manager that has already been destroyed.
        if( App_Base<DollyApp>.Instance && App_Base<DollyApp>.Instance.NodeManager )
        {
            App_Base<DollyApp>.Instance.NodeManager.UnregisterNode( this );
        }
    }

    public void OnPointerClick( PointerEventData eventData )
    {
        App_Base<DollyApp>.Instance.NodeManager.Teleport( this );
    }

    /// <summary>
    /// Disables the toggled colliders and stops both particle sets on their nodes.
    /// </summary>
    public void OnTeleportFrom()
    {
        TeleportFrom.Invoke();

        for( int i = 0; i < _colliderToggles.Count; ++i )
        {
            if( _colliderToggles[ i ] != null )
            {
				_colliderToggles[ i ].enabled = false;
				TeleportNode tpNode = _colliderToggles[ i ].GetComponent<TeleportNode>();
				if ( tpNode )
				{
					tpNode.DisableParticles();
				}
            }
        }
    }

    /// <summary>
    /// Disabling this node's own collider means pointer clicks no longer hit it; the toggled nodes
    /// get their idle particles started.
    /// </summary>
    public void OnTeleportTo()
    {
        TeleportTo.Invoke();

        if (_collider != null)
        {
            _collider.enabled = false;
        }
        for (int i = 0; i < _colliderToggles.Count; ++i)
        {
            if (_colliderToggles[i] != null)
            {
				_colliderToggles[ i ].enabled = true;
				TeleportNode tpNode = _colliderToggles[ i ].GetComponent<TeleportNode>();
				if ( tpNode )
				{
					tpNode.EnableParticles();
				}
			}
        }
    }

	/// <summary>
	/// Returns the HardwireNode routine for the caller to run, or null when there is none; nothing
	/// is started here.
	/// </summary>
	public IEnumerator LoadNode()
	{
		HardwireNode hardwire = GetComponent<HardwireNode>();
		if ( hardwire )
		{
			return hardwire.EnableHardwireRoutine();
		}

		// Return nothing since we wont load this object on time before we start playing
		return null;
	}

    /// <summary>
    /// Runs each time Unity serializes the component. Null toggles and colliders without a
    /// TeleportNode are skipped.
    /// </summary>
    public void OnBeforeSerialize()
    {
        _neighboringNodes = new List<TeleportNode>();
        if( _colliderToggles != null )
        {
            for( int i = 0; i < _colliderToggles.Count; ++i )
            {
                if( _colliderToggles[ i ] == null )
                {
                    continue;
                }

                TeleportNode node = _colliderToggles[ i ].GetComponent<TeleportNode>();

                // !ReferenceEquals instead of != to not call unity overloaded operator
                if( !ReferenceEquals( node, null ) )
                {
                    _neighboringNodes.Add( node );
                }
            }
        }
    }

    public void OnAfterDeserialize()
    {
    }

	/// <summary>
	/// Only the idle set is started; hover particles start on pointer enter.
	/// </summary>
	public void EnableParticles()
	{
		if ( NonHoverParticles )
		{
			StartParticles( NonHoverParticles );
		}
	}

	public void DisableParticles()
	{
		if ( HoverParticles )
		{
			StopParticles( HoverParticles );
		}

		if ( NonHoverParticles )
		{
			StopParticles( NonHoverParticles );
		}
	}

	private void StartParticles( ParticleSystem particleSystem )
	{
		// The object is activated before Play because a particle system on an inactive object does
		// not play.
		particleSystem.gameObject.SetActive( true );
		particleSystem.Play();
	}

	private void StopParticles( ParticleSystem particleSystem )
	{
		particleSystem.gameObject.SetActive( false );
		particleSystem.Stop();
	}

	/// <summary>
	/// Swaps from idle to hover particles; OnPointerExit swaps back.
	/// </summary>
	public void OnPointerEnter( PointerEventData eventData )
	{
		if ( HoverParticles )
		{
			StartParticles( HoverParticles );
		}

		if ( NonHoverParticles )
		{
			StopParticles( NonHoverParticles );
		}
	}

	public void OnPointerExit( PointerEventData eventData )
	{
		// Make sure the particles "spring back" to the small particles
		if ( NonHoverParticles )
		{
			StartParticles( NonHoverParticles );
		}

		if ( HoverParticles )
		{
			StopParticles( HoverParticles );
		}
	}
}
