/*
 * A NodeCanvas action that turns the player about the vertical axis so the main camera's
 * horizontal heading points at _lookAt, and ends immediately.
 */
using NodeCanvas.Framework;
using ParadoxNotion.Design;
using UnityEngine;
using App = DollyApp;

namespace NodeCanvas.Tasks.Actions
{
    [Category("Syritro/Player")]
    public class PlayerLookAt : ActionTask
    {
        public Transform _lookAt;

        private Transform _camTrans;
        private Transform _playerTransform;

        protected override string OnInit()
        {
            _camTrans = Camera.main.transform;
            _playerTransform = App.Instance.Player.transform;
            return null;
        }

        protected override void OnExecute()
        {
            Vector3 dirToTarget = _lookAt.position - _camTrans.position;
            Vector3 camForwardXZ = new Vector3(_camTrans.forward.x, 0.0f, _camTrans.forward.z);
            var targetXZ = new Vector3(dirToTarget.x, 0.0f, dirToTarget.z);

            float angleToLook = Vector3.Angle(camForwardXZ, targetXZ);
            // Example: camera forward (0,0,1) and target direction (1,0,0) give 90 degrees and a
            // cross product y of 1, so the player turns +90; a target at (-1,0,0) gives y of -1
            // and a turn of -90.
            if (Vector3.Cross(camForwardXZ, targetXZ).y < 0.0f) angleToLook *= -1.0f;

            _playerTransform.rotation *= Quaternion.AngleAxis(angleToLook, Vector3.up);
            EndAction();
        }
    }
}
