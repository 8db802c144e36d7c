/*
 * Pools walking crowd characters by prefab and moves them along their paths every frame. Spawn
 * returns a recycled character or creates a new one, and adds it to the active list. Each new
 * character gets a callback that runs when its walk ends: it hides the character and moves it from
 * the active list to its prefab's recycle list. Activate and deactivate switch the FSMOwner and
 * the active characters' visibility on or off, and Update moves characters only while the crowd is
 * active.
 */
using System;
using System.Collections.Generic;
using NodeCanvas.StateMachines;
using Syritro;
using UnityEngine;


public class CrowdManager : MonoBehaviour
{
	private List<CustomCharacter> _activePool = new List<CustomCharacter>();
	private Dictionary<GameObject, List<CustomCharacter>> _recyclePool = new Dictionary<GameObject, List<CustomCharacter>>();
	private int numInstances;
	private Coroutine UpdateActivityCoroutine;

	private bool _crowdActive;

	private void Awake()
	{
		// The crowd starts hidden with its state machine off. The active list is still empty at
		// this point, so only the FSMOwner changes.
		DeactivateCrowd();
	}

	public void ActivateCrowd()
	{
		FSMOwner myFsm = GetComponent<FSMOwner>();

		
		if (myFsm)
		{
			myFsm.enabled = true;
		}
		
		for( int i = 0; i < _activePool.Count; ++i )
		{
			_activePool[i].gameObject.SetActive( true );
			_activePool[i].StartWalkAnimation();
		}
		
		_crowdActive = true;
	}

	public void DeactivateCrowd()
	{
		FSMOwner myFsm = GetComponent<FSMOwner>();

		
		
		if (myFsm)
		{
			myFsm.enabled = false;
			
		}
		
		for( int i = 0; i < _activePool.Count; ++i )
		{
			_activePool[i].gameObject.SetActive( false );
		}
		
		_crowdActive = false;
		
	}
	
	void Update()
	{
		if( _crowdActive )
		{
			// Runs backwards, as a character that finishes here leaves the list.
			for( int i = _activePool.Count - 1; i >= 0; --i )
			{
				_activePool[i].UpdateWalkTrajectory();
			}
		}	
	}
	
	public CustomCharacter Spawn( GameObject prefab )
	{
		CustomCharacter character = null;
		
		// The front of the recycle list is reused first. A recycled character keeps the callback
		// it was given when it was created.
		if( _recyclePool.ContainsKey( prefab ) == true && _recyclePool[prefab].Count > 0 )
		{
			character = _recyclePool[prefab][0];
			
			_recyclePool[prefab].RemoveAt( 0 );
			character.gameObject.SetActive( true );
			
			_activePool.Add( character );
		}
		else
		{
			GameObject go = Instantiate( prefab );
			character = go.GetComponent<CustomCharacter>();
			// The index is padded to two digits, so 3 gives CustomCharacter_03 and 123 stays
			// CustomCharacter_123.
			character.name = String.Format( "CustomCharacter_{0:00}", numInstances );
			
			// This stops Start from playing an activity clip or launching the walk coroutine, so a
			// spawned character moves only through StartWalkTrajectory and Update.
			character.AutoActivate = false;
			_activePool.Add( character );
			
			// The lambda captures the prefab, so the character always returns to the list of the
			// prefab it was made from.
			character.DestroyMeFn = x => OnRecycleCharacter( prefab, x );
			++numInstances;
		}
		
		return character;
	}
	
	private void OnRecycleCharacter( GameObject prefab, CustomCharacter character )
	{
		if( _recyclePool.ContainsKey( prefab ) == false )
		{
			_recyclePool.Add( prefab, new List<CustomCharacter>() );
		}
		
		character.gameObject.SetActive( false );
		_recyclePool[prefab].Add( character );
		
		// The character is removed from the active list at once, also from inside the Update loop.
		_activePool.Remove( character );
	}
}
