/*
 * Credits screen: it waits for app readiness at start, and a controller click or app button starts
 * the MainMenuScene scene, then disables the component so this fires once.
 */
using System.Collections;
using UnityEngine;
using Syritro;
using TMPro;

public class Credits : MonoBehaviour {
    public string MainMenuScene;
    public TextMeshPro Text;

    private IEnumerator Start() {
        yield return App.IsReady();
    }

    private void Update() {
        if (GvrControllerInput.ClickButton || GvrControllerInput.AppButton) {
            App_Base<DollyApp>.Instance.StartScene(MainMenuScene);
            enabled = false;
        }
    }
}
