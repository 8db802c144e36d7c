/*
 * A NodeCanvas action that gives the agent's CharController a MoveToTargetAction along the
 * blackboard spline, with optional final orientation and ease-in and ease-out distances. It then
 * either ends at once or waits for the controller's OnActionEnded event.
 */
using NodeCanvas.Framework;
using ParadoxNotion.Design;
using UnityEngine;

namespace NodeCanvas.Tasks.Actions
{
    [Name("Char Follow Spline")]
    [Category("Syritro")]
    public class CharFollowSpline : ActionTask<CharController>
    {
        [RequiredField]
        public BBParameter<BezierSpline> spline;
        public Transform TargetOrientation;
        public float EaseInDistance = 0.2f;
        public float EaseOutDistance = 0.2f;
        public bool isWaitUntilFinished = true;
        public bool isWalk = true;

        protected override void OnExecute()
        {
            if (agent)
            {
                // With no TargetOrientation, the identity rotation is passed with the orientation
                // flag false; with no agent, nothing runs and the action is not ended.
                agent.SetAction(new CharController.MoveToTargetAction(spline.value, isWalk, TargetOrientation == null ? Quaternion.identity : TargetOrientation.rotation, TargetOrientation != null, EaseInDistance, EaseOutDistance));
                if (isWaitUntilFinished)
                {
                    agent.OnActionEnded += OnActionFinished;
                }
                else EndAction(true);
            }
        }

        protected override void OnStop()
        {
            // The handler is removed on stop as well as on finish, so a later execution never
            // receives a stale subscription.
            if (agent) agent.OnActionEnded -= OnActionFinished;
        }

        private void OnActionFinished()
        {
            if(agent) agent.OnActionEnded -= OnActionFinished;
            EndAction(true);
        }
    }
}
