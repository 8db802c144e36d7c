/*
 * Two NodeCanvas actions that each finish in the same execution. One posts a Wwise event on the
 * agent's game object. The other sets the agent collider's enabled state to isOn, which assigns
 * the value rather than flipping the current state.
 */
using ParadoxNotion;
using ParadoxNotion.Design;
using NodeCanvas.Framework;
using UnityEngine;

namespace NodeCanvas.Tasks.Actions{
	[Category("Syritro")]
	[Name("Post One Shot Wwise Event")]
	public class PostOneShotWwiseEvent : ActionTask<AkGameObj>{

        public string eventName;

		protected override void OnExecute(){

            AkSoundEngine.PostEvent(eventName, agent.gameObject);
            EndAction();
		}
        
	}

	[Category("Syritro")]
	[Name("Toggle Collider")]
	public class ToggleCollider : ActionTask<Collider>{

        public bool isOn;

		protected override void OnExecute(){

            agent.enabled = isOn;
            EndAction();
		}
	}
}
