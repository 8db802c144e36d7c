/*
 * Casts the given name to an Intent and asks the app to start that scene.
 */
using Syritro;
using JetBrains.Annotations;
using UnityEngine;

public class SceneSelector : MonoBehaviour
{
	public void GoToScene( [UsedImplicitly] string name )
	{
		App.Instance.StartScene((Intent)name, true, false);
	}
}
