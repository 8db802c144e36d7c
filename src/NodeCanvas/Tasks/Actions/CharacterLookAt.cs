/*
 * NodeCanvas action that passes the Target blackboard value to the agent CharController's
 * SetLookTarget and then ends at once.
 */
using UnityEngine;
using NodeCanvas.Framework;
using ParadoxNotion.Design;

namespace NodeCanvas.Tasks.Actions
{
    [Category("Syritro/Character")]
    public class CharacterLookAt : ActionTask<CharController>
    {
        public BBParameter<Transform> Target;


        protected override void OnExecute()
        {
            agent.SetLookTarget(Target.value);
            EndAction();
        }
    }
}
