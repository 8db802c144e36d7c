/*
 * NodeCanvas action that asks the App singleton to start the scene named in sceneName when the
 * action executes.
 */
using Syritro;
using NodeCanvas.Framework;
using ParadoxNotion.Design;
using UnityEngine;

namespace NodeCanvas.Tasks.Actions{
    [Category("Syritro")]
    [Name("Change Scene")]
	public class ChangeScene : ActionTask {

        public string sceneName;

		protected override void OnExecute(){                       

			App.Instance.StartScene(sceneName, true, false);
		}
	}
}
