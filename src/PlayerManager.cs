/*
 * Creates the Player at app awake, keeps it across scene loads, and forwards swipe, long-press and
 * click input to it. During each scene transition it makes the player visible, resets its
 * position, recenters and zeroes rotations, clears subtitles, and at end of frame turns the player
 * against the head's yaw. When a new scene becomes active, other than the configured load scene,
 * it fades the player out if no root object has a SceneInitializer. In either case it resets the
 * tool stack.
 */
using System;
using System.Collections;
using JetBrains.Annotations;
using UnityEngine;
using Syritro;
using UnityEngine.SceneManagement;

public class PlayerManager : MonoBehaviour
{
	[SerializeField] private Player _playerPrefab;
	
	private void AppAwake()
	{
		DollyApp.Instance.Player = Instantiate(_playerPrefab);
		// OnLoadScene runs during every scene transition, and OnNewSceneLoaded runs after each
		// active-scene change.
		DollyApp.Instance.DuringSceneTransition += OnLoadScene;
		SceneManager.activeSceneChanged += OnNewSceneLoaded;
		DontDestroyOnLoad(DollyApp.Instance.Player);
	}

	public void OnSwipe(DollyPointerEventData eventData)
	{
		DollyApp.Instance.Player.OnSwipe(eventData);
	}

	public void OnAppLongPress(DollyPointerEventData eventData)
	{
		DollyApp.Instance.Player.OpenMenu();
	}

	public void OnAppDown(DollyPointerEventData eventData)
	{
	}

	public void OnAppClick(DollyPointerEventData eventData)
	{
		DollyApp.Instance.Player.CloseMenu();
	}

	public void ResetPlayer()
	{
		DollyApp.Instance.Player.ResetPosition();
		DollyApp.Instance.Player.PlayerFader.FadeToInvisible();
	}
	
	private void OnLoadScene()
	{
		DollyApp.Instance.Player.PlayerFader.FadeToVisible(null, 0);
		
		DollyApp.Instance.Player.ResetPosition();
		
		// Recenter to look "forward".
		DollyApp.Instance.Player.GvrRecenterOnlyController.enabled = false;
		DollyApp.Instance.Player.GvrRecenterOnlyController.enabled = true;
		
		DollyApp.Instance.Player.Transform.rotation = Quaternion.identity;
		// Zeroes the camera's parent as well as the player, so no yaw left over from the previous
		// scene remains.
		Camera.main.transform.parent.localRotation = Quaternion.identity;

		DollyApp.Instance.Player.SubtitleManager.ClearText();

		StartCoroutine(OffsetHeadRotationAtNextEndOfFrame());
	}

	private IEnumerator OffsetHeadRotationAtNextEndOfFrame()
	{
		yield return new WaitForEndOfFrame();
		// The player's yaw is set to the inverse of the head's yaw. For example, a head yaw of 30
		// degrees gives a player yaw of 330 (-30).
		DollyApp.Instance.Player.Transform.rotation = Quaternion.Euler(0, Quaternion.Inverse(GvrVRHelpers.GetHeadRotation()).eulerAngles.y, 0);
	}

	private void OnNewSceneLoaded(Scene oldScene, Scene newScene)
	{
		// The scene name comes from AppPreferences.LoadScene.
		if (newScene.name.Equals(DollyApp.Instance.Preferences.GetPreference<AppPreferences>().LoadScene))
		{
			// do not do this during bumper transition
			return;
		}
		
		SceneInitializer sceneInitializer = null;
		// Only root objects are checked, and the search stops at the first SceneInitializer found.
		foreach (var root in newScene.GetRootGameObjects())
		{
			sceneInitializer = root.GetComponent<SceneInitializer>();
			if (sceneInitializer != null)
				break;
		}
		
		if (sceneInitializer == null)
		{
			DollyApp.Instance.Player.PlayerFader.FadeToInvisible();
		}
		
		// Runs for every scene except the load scene, whether or not an initializer was found.
		DollyApp.Instance.ToolStack.ClearAndSetToDefaultTool();
	}
}
