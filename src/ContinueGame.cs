/*
 * Chooses the main menu's start or continue label and the scene it launches, from boolean flags in
 * the app save data. Start waits for localization, then reloads save data with disk writes off so
 * browsing the menu saves nothing. It shows the restart button only when the has-save-data flag is
 * set. StartContinueScene turns disk writes back on, marks that save data now exists, and opens
 * the scene after the latest completed scene with a Checkpoint intent. NewGame starts the start
 * scene directly, without the Checkpoint flag.
 */
using System.Collections;
using System.Collections.Generic;
using JetBrains.Annotations;
using Syritro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using App = DollyApp;

public class ContinueGame : MonoBehaviour
{
    [SerializeField] private string _startScene;
    [SerializeField] private List<SceneCompleteSaveKey> _sceneSaveKeys;
    [SerializeField] private SaveDataKey _hasSaveData;
    [SerializeField] private Text _startButtonText;
    [SerializeField] private GameObject _restartButton;

    private void OnValidate()
    {
        // Drops empty inspector slots so the reverse scan in StartContinueScene never reads a null
        // key.
        _sceneSaveKeys.RemoveAll(item => item == null);
    }

    private IEnumerator Start()
    {
        yield return Localization.IsReady();

        App.Instance.SaveData.SaveToDisk = false;
        App.Instance.SaveData.ReloadFromDisk();

        if (App.Instance.SaveData.GetBool(_hasSaveData.Key))
        {
            _startButtonText.text = App.Instance.Localization["menu_continue"];
            _restartButton.SetActive(true);
        }
        else
        {
            _startButtonText.text = App.Instance.Localization["menu_start"];
            _restartButton.SetActive(false);
        }
    }

    [UsedImplicitly]
    public void StartContinueScene()
    {
        App.Instance.SaveData.SaveToDisk = true;
        App.Instance.SaveData.SetBool(_hasSaveData.Key, true);

        // Walks from the end, so the last listed completed scene wins. For keys [A, B, C] with A
        // and B set, C is skipped and B.NextScene is loaded. With none set, it falls through to
        // _startScene.
        for (int i = _sceneSaveKeys.Count - 1; i >= 0; i--)
        {
            SceneCompleteSaveKey key = _sceneSaveKeys[i];
            if (App.Instance.SaveData.GetBool(key.Key))
            {
                StartSceneWithCheckPiointsEnabled(key.NextScene);
                return;
            }
        }

        StartSceneWithCheckPiointsEnabled(_startScene);
    }

    [UsedImplicitly]
    public void NewGame()
    {
        App.Instance.StartScene(_startScene);
    }

    private void StartSceneWithCheckPiointsEnabled(string scene)
    {
        Intent intent = new Intent(scene);
        intent.Add("Checkpoint", true);
        App.Instance.StartScene(intent, true);
    }
}
