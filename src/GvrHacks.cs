/*
 * Once the app is ready and a Player exists, debug builds show the player's GVR FPS object and set
 * the main camera to clear with a solid color. AppAwake keeps the emulator config alive across
 * scene loads.
 */
using System.Collections;
using System.Collections.Generic;
using JetBrains.Annotations;
using Syritro;
using UnityEngine;
using Gvr.Internal;

public class GvrHacks : MonoBehaviour
{
	private void AppAwake()
	{
		DontDestroyOnLoad(EmulatorConfig.Instance);
	}

	private IEnumerator Start()
	{
		yield return StartCoroutine(App.IsReady());
		// Polls once per frame, because the Player is assigned separately, by
		// PlayerManager.AppAwake.
		while (!DollyApp.Instance.Player)
			yield return null;
		
		if (Debug.isDebugBuild)
		{
			DollyApp.Instance.Player.GvrFps.gameObject.SetActive(true);
			Camera.main.clearFlags = CameraClearFlags.SolidColor;
		}
	}
}
