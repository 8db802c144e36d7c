/*
 * NodeCanvas action that waits a random time between a minimum and a maximum, then ends with
 * success or failure as set by finishStatus.
 */
using ParadoxNotion;
using ParadoxNotion.Design;
using NodeCanvas.Framework;

using UnityEngine;

namespace NodeCanvas.Extra {
	[Category("✫ Utility")]
	public class WaitRange : ActionTask{

		public BBParameter<float> minWaitTime = 0f;
		public BBParameter<float> maxWaitTime = 1f;
		public CompactStatus finishStatus = CompactStatus.Success;

		private float waitTime;

		/// <summary>
		/// When the minimum is not below the maximum, only the minimum is shown, which matches how
		/// OnExecute chooses the wait.
		/// </summary>
		protected override string info{
			get {
				if (minWaitTime.value < maxWaitTime.value){
					return "Wait between " + minWaitTime + " and " + maxWaitTime + " sec.";
				}
				return "Wait " + minWaitTime + " sec.";
			}
		}

		protected override void OnExecute(){
			// The wait is chosen once per execution. Example: a minimum of 2 and a maximum of 1
			// waits exactly 2 seconds.
			if (minWaitTime.value < maxWaitTime.value){
			    waitTime = Random.Range(minWaitTime.value, maxWaitTime.value);
			}
			else {
				waitTime = minWaitTime.value;
			}
		}

		protected override void OnUpdate(){
			// elapsedTime comes from the ActionTask base. The action ends as a success only when
			// finishStatus is Success.
			if (elapsedTime >= waitTime){
				EndAction(finishStatus == CompactStatus.Success);
			}
		}
	}
}
