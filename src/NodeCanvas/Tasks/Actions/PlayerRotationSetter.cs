/*
 * A NodeCanvas action that replaces the player's world rotation with the Euler angles in
 * NewRotation and ends immediately.
 */
using NodeCanvas.Framework;
using ParadoxNotion.Design;
using UnityEngine;
using App = DollyApp;

namespace NodeCanvas.Tasks.Actions
{
    [Category("Syritro/Player")]
    public class PlayerRotationSetter : ActionTask
    {
        public Vector3 NewRotation;

        protected override void OnExecute()
        {
            App.Instance.Player.transform.rotation = Quaternion.Euler(NewRotation);
            EndAction();
        }
    }
}
