/*
 * Once the app is ready, loads each listed scene that is not already loaded, then marks the scene
 * initialized and, if enabled, fades the player fader to invisible. Empty names are skipped.
 */
using System.Collections;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.SceneManagement;
using Syritro;

[ExecuteInEditMode]
public class SubSceneLoader : MonoBehaviour, SceneInitializer
{
	[UsedImplicitly, SerializeField]
	private string[] _sceneNames = null;
	[UsedImplicitly, SerializeField]
	private bool _clearPlayerFaderOnSceneLoad = true;
	public bool SceneInitialized { get; set; }

	[ExecuteInEditMode]
	private void Awake()
	{
		if(_sceneNames == null)
		{
			return;
		}

		foreach (string sceneName in _sceneNames)
		{
			if(string.IsNullOrEmpty(sceneName))
			{
				continue;
			}

			Scene scene = SceneManager.GetSceneByName(sceneName);
			if(!scene.isLoaded)
			{
			}
		}
	}

	private IEnumerator Start()
	{
		yield return App.IsReady();
		foreach (string sceneName in _sceneNames)
		{
			if(string.IsNullOrEmpty(sceneName))
			{
				continue;
			}

			Scene scene = SceneManager.GetSceneByName(sceneName);
			if(!scene.isLoaded)
			{
				// Waiting on each StartScene in turn loads the scenes one after another, so
				// SceneInitialized is set only after all of them are loaded.
				yield return App_Base<DollyApp>.Instance.StartScene((Intent)sceneName, false, true);
			}
		}

		SceneInitialized = true;

		if (_clearPlayerFaderOnSceneLoad)
		{
			App_Base<DollyApp>.Instance.Player.PlayerFader.FadeToInvisible();
		}
	}
}
