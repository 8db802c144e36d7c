/*
 * Moves a character along a Bezier spline as a graph action, driving the CharController found on
 * Target or on the agent's own object. Execution hands the controller a move action and waits for
 * its OnActionEnded event. Both finishing and stopping unsubscribe the handler, so each run
 * listens only once.
 */
using NodeCanvas.Framework;
using ParadoxNotion.Design;
using UnityEngine;

namespace NodeCanvas.Tasks.Actions
{
    [Name("Follow Spline")]
    [Category("Syritro")]
    public class FollowBezier : ActionTask
    {
        [RequiredField]
        public BBParameter<BezierSpline> spline;

        public GameObject Target;
        public Transform TargetOrientation;
        
        private CharController _controller;
        public float EaseInDistance = 0.2f;
        public float EaseOutDistance = 0.2f;
        public bool isWalk = true;

        protected override void OnExecute()
        {
            // Moves Target when it is assigned, and otherwise the agent's own object.
            var target = Target ?? agent.gameObject;
            _controller = target == null
                ? null
                : target.GetComponent<CharController>();
            // With no CharController on the chosen object, the action ends at once as failed.
            if (_controller)
            {
                _controller.SetAction(new CharController.MoveToTargetAction(spline.value, isWalk, TargetOrientation == null ? Quaternion.identity : TargetOrientation.rotation, TargetOrientation != null, EaseInDistance, EaseOutDistance));
                // Unlike CharFollowSpline, this always waits for the controller to report that the
                // move ended.
                _controller.OnActionEnded += OnActionFinished;
            }
            else EndAction(false);
        }

        protected override void OnStop()
        {
            if (_controller) _controller.OnActionEnded -= OnActionFinished;
        }

        /// <summary>
        /// The handler removes itself before ending, so a later action on the same controller
        /// cannot end this task again.
        /// </summary>
        private void OnActionFinished()
        {
            if (_controller) _controller.OnActionEnded -= OnActionFinished;
            EndAction(true);
        }
    }
}
