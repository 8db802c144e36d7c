/*
 * Selects the start-menu tool one frame after the app is ready, and removes it on the next
 * active-scene change.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

public class SetStartMenuTool : MonoBehaviour
{
    [SerializeField]
    private StartMenuTool _startMenuTool = null;

    private IEnumerator Start()
    {
        yield return StartCoroutine(Syritro.App.IsReady());
        yield return null;

        _startMenuTool.SetAsCurrentTool();
        SceneManager.activeSceneChanged += OnSceneChange;
    }

    private void OnDestroy()
    {
        SceneManager.activeSceneChanged -= OnSceneChange;
    }

    private void OnSceneChange(Scene from, Scene to)
    {
        // Only while an App instance exists.
        if (Syritro.App.Instance != null)
            _startMenuTool.RemoveTool();
    }
}
