/*
 * Defines NodeCanvas action tasks that drive the player, save data and components from a behaviour
 * graph. The teleport, fade-wait and save tasks finish asynchronously, ending the action from a
 * callback or a coroutine after the app reports ready. The enable and log tasks end in the same
 * frame they execute.
 */
using NodeCanvas.Framework;
using ParadoxNotion.Design;
using Syritro;
using System.Collections;
using NodeCanvas.Tasks.Conditions;
using UnityEngine;
using App = DollyApp;

namespace NodeCanvas.Tasks.Actions
{

	[Name("Teleport Player")]
	[Category( "Syritro/Player" )]
	public class TeleportPlayer : ActionTask<TeleportNode>
	{
		/// <summary>
		/// When set, the player is placed at this transform's position and rotation instead of the
		/// agent node's own transform.
		/// </summary>
		public Transform TransformOverride;

		/// <summary>
		/// The action finishes only when the teleport's completion callback fires after the node
		/// load and fade-in.
		/// </summary>
		protected override void OnExecute()
		{
			App.Instance.NodeManager.Teleport(agent, null, OnTeleportComplete, TransformOverride);
		}

		/// <summary>
		/// Without this callback ending the action, the task would keep running.
		/// </summary>
		private void OnTeleportComplete()
		{
			EndAction();
		}
	}

	[Category( "Syritro/Player" )]
	public class WaitForFadeToComplete : ActionTask
	{
		protected override void OnExecute()
		{
			StartCoroutine( OnExecuteRoutine() );
		}

		private IEnumerator OnExecuteRoutine()
		{
			// Waits for the app so App.Instance.Player is available in the next step.
			yield return StartCoroutine( App.IsReady() );

			// Completes once the fader's base layer, layer 0, is not in a transition.
			yield return new WaitUntil( () => !App.Instance.Player.PlayerFader.FadeAnimator.IsInTransition( 0 ) );
			
			EndAction();
		}
	}

	[Category( "Syritro/SaveData" )]
	public class SaveDataTask : ActionTask
	{
		public SaveDataKey SaveDataKey;
		public float       Value;
		public bool        ForceSave;

		protected override void OnExecute()
		{
			StartCoroutine( SaveData() );
		}
		
		IEnumerator SaveData()
		{
			yield return Syritro.App.IsReady();
			// Writes after the app is ready; ForceSave is passed straight through to SetFloat.
			App.Instance.SaveData.SetFloat( SaveDataKey.Key, Value, ForceSave );
			EndAction();
		}
	}

	[Category( "Syritro/SaveData" )]
	public class SaveDataToDiskTask : ActionTask
	{
		protected override void OnExecute()
		{
			StartCoroutine( SaveData() );
		}
		
		IEnumerator SaveData()
		{
			yield return Syritro.App.IsReady();
			// Flush is called only after the app is ready, so App.Instance is set when it runs.
			App.Instance.SaveData.Flush();
			EndAction();
		}
	}

	[Name("Set Enable")]
	[Category( "Syritro" )]
	public class SetEnable : ActionTask<Behaviour>
	{
		public bool SetTo;

		protected override void OnExecute()
		{
			// Toggles only this Behaviour component on the agent, not its GameObject.
			agent.enabled = SetTo;
			EndAction();
		}
	}

	[Category( "✫ Utility" )]
	public class DebugLog : ActionTask
	{
		public string message;
		
		protected override void OnExecute()
		{
			Debug.Log(message);
			EndAction();
		}
	}
}
