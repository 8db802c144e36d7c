/*
 * Once the app is ready, marks every listed save-data key as true.
 */
using System.Collections;
using Syritro;
using UnityEngine;

public class InventoryDemo : MonoBehaviour {
    [SerializeField] private string[] _initialKeys;
    
    private IEnumerator Start() {
        yield return StartCoroutine(App.IsReady());

        for (int i = 0; i < _initialKeys.Length; i++) {
            App_Base<DollyApp>.Instance.SaveData.SetBool(_initialKeys[i], true);
        }
    }
}
