/*
 * Writes the configured statement into the referenced UI Text when TriggerUI is called.
 */
using UnityEngine;
using UnityEngine.UI;


public class TriggerUIText : MonoBehaviour {

    public Text textElement;

    public string statement;

    public void TriggerUI() {

        textElement.text = statement;
    }
}
