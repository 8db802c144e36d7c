/*
 * A NodeCanvas action that writes the chosen ShowBehavior into the agent InteractionTag's
 * _showBehavior field and ends immediately.
 */
using JetBrains.Annotations;
using NodeCanvas.Framework;
using ParadoxNotion.Design;

namespace NodeCanvas.Tasks.Actions
{
    [Name("Set Interaction Tag Show Behaviour")]
    [Category("Syritro")]
    public class SetInteractionTagShowBehaviour : ActionTask<InteractionTag>
    {
        public InteractionTag.ShowBehavior ShowBehavior;

        protected override void OnExecute()
        {
            agent._showBehavior = ShowBehavior;
            EndAction();
        }
    }
}
