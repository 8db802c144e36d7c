/*
 * Defines NodeCanvas condition tasks that a behaviour graph polls on each check: a repeating
 * countdown, app readiness, the checkpoint intent, current-node and visibility tests, reflected
 * preference flags, and save-data comparisons. AppFinishedLoading sets a flag from a coroutine
 * started at init. The save-data conditions log and return false while App.Instance is null.
 * Countdown keeps its running coroutine in a field, so each check knows whether to start a fresh
 * countdown.
 */
using NodeCanvas.Framework;
using ParadoxNotion;
using ParadoxNotion.Design;
using Syritro;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using App = DollyApp;

namespace NodeCanvas.Tasks.Conditions
{
	[Category( "Syritro" )]
	[Description( "Will return true after a specific amount of time has passed and false while still counting down" )]
	public class Countdown : ConditionTask
	{
		/// <summary>
		/// Counts down in seconds of scaled frame time.
		/// </summary>
		public BBParameter<float> timer = 1;

		/// <summary>
		/// Remaining seconds, shown in info with two decimals; for example, 0.4567 shows as 0.46.
		/// </summary>
		private float     currentTime;
		private Coroutine _coroutine;

		protected override string info
		{
			get { return string.Format( "Countdown {0}", currentTime.ToString("0.00") ); }
		}

		/// <summary>
		/// Stopping and clearing the coroutine means the next check after re-enable starts a fresh
		/// countdown from timer.
		/// </summary>
		protected override void OnDisable()
		{
			if ( _coroutine != null )
			{
				StopCoroutine( _coroutine );
				_coroutine = null;
			}
		}

		/// <summary>
		/// The first check starts the countdown. Once it has reached zero, the next check starts a
		/// new one from timer, so checking keeps cycling.
		/// </summary>
		protected override bool OnCheck()
		{
			if ( _coroutine == null )
			{
				currentTime = timer.value;
				_coroutine  = StartCoroutine( CountdownRoutine() );
			}

			// With timer 1 at 60 frames a second, currentTime drops by about 0.0167 per frame, so
			// checks return false for about 60 frames. The check that first sees zero or below
			// clears _coroutine and returns true.
			if ( currentTime <= 0 )
			{
				_coroutine = null;
				return true;
			}
			return false;
		}

		IEnumerator CountdownRoutine()
		{
			// The loop may stop slightly below zero, which the check still treats as done.
			while ( currentTime > 0 )
			{
				currentTime -= Time.deltaTime;
				yield return null;
			}
		}
	}

	[Category( "Syritro" )]
	public class AppFinishedLoading : ConditionTask
	{
		private bool _loaded;

		/// <summary>
		/// Starts waiting at init, so checks return false until the app reports ready.
		/// </summary>
		protected override string OnInit()
		{
			StartCoroutine( IsReady() );
			return null;
		}

		IEnumerator IsReady()
		{
			yield return App.IsReady();
			_loaded = true;
		}

		protected override bool OnCheck()
		{
			return _loaded;
		}
	}

	[Category( "Syritro" )]
	public class CheckpointsEnabled : ConditionTask
	{
		protected override bool OnCheck()
		{
			// Reads the Checkpoint extra from the app intent, passing false as the default.
			return App.Instance.Intent.GetExtra("Checkpoint", false);
		}
	}

	[Category("Syritro")]
	public class IsAtNode : ConditionTask<TeleportNode>
	{
		protected override bool OnCheck()
		{
			// Stays false until a teleport has set CurrentNode on the manager.
			return App.Instance.NodeManager.CurrentNode == agent;
		}
	}

	/// <summary>
	/// Same check as IsPreferenceSet; only the type differs.
	/// </summary>
	[Category("Syritro")]
	public class IsDeveloperOnlyPreferenceSet : IsPreferenceSet {
		protected override bool OnCheck()
		{
			return base.OnCheck();
		}
	}

	[Category("Syritro")]
	public class IsPreferenceSet : ConditionTask
	{
		private FieldInfo _field;
		[SerializeField]
		private System.Type Preference;
		[SerializeField]
		private string FieldName;

		/// <summary>
		/// Resolved once at init. A missing field makes init report an error and every check return
		/// false.
		/// </summary>
		protected override string OnInit()
		{
			// The field is resolved only here, so changing FieldName after init does not affect
			// later checks.
			_field = Preference.RTGetField( FieldName );
			if( _field == null )
			{
				return "Missing Field Info";
			}
			return null;
		}

		protected override bool OnCheck()
		{
			// Returning false while the app is missing lets graphs check this before App.IsReady
			// completes.
			if( !Syritro.App.Instance || _field == null )
			{
				return false;
			}

			// The cast throws if the named field is not a bool.
			return (bool)_field.GetValue( Syritro.App.Instance.Preferences.GetPreference( Preference ) );
		}

		/// <summary>
		/// Preference.Name is read only when FieldName is set.
		/// </summary>
		protected override string info =>
			string.IsNullOrEmpty( FieldName ) ? "No Preference Selected" : $"{Preference.Name}.{FieldName}";
	}

	[Category("Syritro")]
	public class IsRendering : ConditionTask<Renderer>
	{
		protected override bool OnCheck()
		{
			// isVisible is true while any camera renders this renderer, which in the editor
			// includes the scene view camera.
			return agent.isVisible;
		}

		protected override string info => agent != null ? $"Rendering {agent.name}" : "Rendering null";
	}

	[Category( "Syritro" )]
	public class IsRenderingCharacter : ConditionTask<CharController>
	{
		protected override bool OnCheck()
		{
			return !agent.IsCulled;
		}

		protected override string info => agent != null ? $"Rendering {agent.name}" : "Rendering null";
	}
	
	[Category( "Syritro" )]
	public class IsInInventory : ConditionTask<GrabbableObject>
	{
		protected override bool OnCheck()
		{
			return agent.IsInInventory();
		}
	}
	[Category( "Syritro" )]
	public class IsInInventory2 : ConditionTask
	{
		public string _key = null;
		
		protected override bool OnCheck()
		{
			// App.Instance is not checked here, so this requires the app to be ready.
			return App.Instance.SaveData.GetBool( _key );
		}
	}

	[Category( "Syritro/SaveData" )]
	public class SaveDataComparison : ConditionTask
	{
		public SaveDataKey LeftDataKey;
		public SaveDataKey RightDataKey;

		protected override bool OnCheck()
		{
			if ( Syritro.App.Instance == null )
			{
				Debug.Log("App is not ready.  Wait for DollyApp.IsReady() routine to complete.");
				return false;
			}
			
			// Strictly greater: equal values return false.
			return App.Instance.SaveData.GetFloat( LeftDataKey.Key ) > App.Instance.SaveData.GetFloat( RightDataKey.Key );
		}

		protected override string info =>
			LeftDataKey && RightDataKey ? $"{LeftDataKey.name} > {RightDataKey.name} " : base.info;
	}

	[Category( "Syritro/SaveData" )]
	public class SaveDataCondition : ConditionTask
	{
		public SaveDataKey SaveDataKey;
		public float ComparisonValue;

		protected override bool OnCheck()
		{
			if ( Syritro.App.Instance == null )
			{
				Debug.Log("App is not ready.  Wait for DollyApp.IsReady() routine to complete.");
				return false;
			}
			
			// A stored 3 against a ComparisonValue of 3 returns false, while a stored 3.5 returns
			// true.
			return App.Instance.SaveData.GetFloat( SaveDataKey.Key ) > ComparisonValue;
		}

		protected override string info =>
			SaveDataKey ? $"{SaveDataKey.name} > {ComparisonValue} " : base.info;
	}
}
