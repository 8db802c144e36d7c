/*
 * Holds a teleport node's events plus the colliders and interaction tags that switch with it.
 * Arriving raises PreTeleportTo and then TeleportTo, enables the colliders and shows the tags.
 * Leaving raises TeleportFrom, disables the colliders and hides the tags. Init disables the
 * colliders up front, and when a tool is enabled at the node the tags follow that tool's
 * TagsVisibleOnActivate setting.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

[System.Serializable]
public class TeleportNodeEvents : ScriptableObject
{
	[SerializeField]
	public string NodeName;
	
	[SerializeField]
	public UnityEvent TeleportFrom = new UnityEvent();
	[SerializeField]
	public UnityEvent TeleportTo = new UnityEvent();
	[SerializeField]
	public UnityEvent PreTeleportTo = new UnityEvent();

	[SerializeField] private List<Collider> _colliderToggles = new List<Collider>();
	[SerializeField] private List<InteractionTag> _tagToggles = new List<InteractionTag>();
	
	public void Init()
	{
		for (int i = 0; i < _colliderToggles.Count; i++)
		{
			// Empty or destroyed entries in the list are skipped.
			if(_colliderToggles[i] != null)
			{
				_colliderToggles[i].enabled = false;
			}
		}
	}

	public void OnToolEnabledAtNode(PlayerTool playerTool)
	{
		SetTagVisibilityAtNode(playerTool.TagsVisibleOnActivate);
	}
	
	public void OnTeleportFrom()
	{
		if (TeleportFrom != null)
		{
			TeleportFrom.Invoke();
		}
		for (int i = 0; i < _colliderToggles.Count; i++)
		{
			if(_colliderToggles[i] != null)
			{
				_colliderToggles[i].enabled = false;
			}
		}
		// Departure hides the tags regardless of any tool's setting.
		SetTagVisibilityAtNode(false);
	}

	private void SetTagVisibilityAtNode(bool visibility)
	{
		for (int i = 0; i < _tagToggles.Count; i++)
		{
			if(_tagToggles[i] != null)
			{
				_tagToggles[i].ShowIcon(visibility);
			}
		}
	}

	public void OnTeleportTo()
	{
		// Each event is skipped if null; PreTeleportTo always runs before TeleportTo.
		if (PreTeleportTo != null)
		{
			PreTeleportTo.Invoke();
		}
		if (TeleportTo != null)
		{
			TeleportTo.Invoke();
		}
		
		for (int i = 0; i < _colliderToggles.Count; i++)
		{
			if(_colliderToggles[i] != null)
			{
				_colliderToggles[i].enabled = true;
			}
		}
		
		SetTagVisibilityAtNode(true);
	}

	public void AddToToggles(Collider collider)
	{
		// The Contains check keeps each collider listed once, so a single Remove takes it out
		// entirely.
		if (!_colliderToggles.Contains(collider))
		{
			_colliderToggles.Add(collider);
		}
	}

	public void RemoveFromToggles(Collider collider)
	{
		if (_colliderToggles.Contains(collider))
		{
			_colliderToggles.Remove(collider);
		}
	}

	public void AddTagToToggles(InteractionTag interactionTag)
	{
		if (!_tagToggles.Contains(interactionTag))
		{
			_tagToggles.Add(interactionTag);
		}
	}

	public void RemoveTagFromToggles(InteractionTag interactionTag)
	{
		if (_tagToggles.Contains(interactionTag))
		{
			_tagToggles.Remove(interactionTag);
		}
	}
}
