/*
 * A condition that reads the agent Animator's current state on the chosen layer and passes when
 * its name matches StateName. With Finished set, normalizedTime must also have reached 1, meaning
 * at least one full play.
 */
using NodeCanvas.Framework;
using ParadoxNotion.Design;
using UnityEngine;


namespace NodeCanvas.Tasks.Conditions
{

	[Category("✫ Blackboard")]
	public class CheckAnimatorState : ConditionTask<Animator>
	{
		[BlackboardOnly]
		public string StateName;
		public bool Finished;
		public int Layer;
	    private bool hasEntered;

        protected override string info
		{
			get {
				return agent == null ? string.Empty : "{0} state".FormatWith(agent.name + " == " + StateName);
			}
		}

		protected override bool OnCheck()
		{
			var result = false;
			var state = agent.GetCurrentAnimatorStateInfo(Layer);
			if (Finished) {
				// normalizedTime counts plays, so a looping state passes once its first loop ends.
				result = state.IsName(StateName) && state.normalizedTime >= 1;
			} else {
				result = state.IsName(StateName);
            }
			return result;
		}
	}
}
