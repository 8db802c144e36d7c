/*
 * Clears every listed inventory object's key in save data by setting it to false, and skips this
 * while there is no app instance.
 */
using Syritro;
using UnityEngine;

public class InventoryRegistry : MonoBehaviour {
    public InventoryObject[] _inventoryObjects;
    
    public void ClearInventoryData() {
        for (int i = 0; i < _inventoryObjects.Length; i++) {
            if (App_Base<DollyApp>.Instance != null) {
                App_Base<DollyApp>.Instance.SaveData.SetBool(_inventoryObjects[i].Key, false);
            }
        }
    }
}
