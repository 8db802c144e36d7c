/*
 * Sets the referenced object's active state to the value passed to TriggerSetActive.
 */
using UnityEngine;


public class TriggerGameObject : MonoBehaviour {

    public GameObject desiredObject;
    

    public void TriggerSetActive(bool isOn) { 

        desiredObject.SetActive(isOn);
    }
}
