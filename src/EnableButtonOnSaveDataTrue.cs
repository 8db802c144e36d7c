/*
 * Sets the sibling Button's interactable state once the app is ready, from float save data
 * compared against a threshold.
 */
using System.Collections;

using UnityEngine;
using UnityEngine.UI;
using App = DollyApp;

public class EnableButtonOnSaveDataTrue : MonoBehaviour
{
    [SerializeField] private SaveDataKey _saveDataKey;
    [SerializeField] private float _comparisonValue;
    [SerializeField] private bool _invert;
    [SerializeField] private SaveDataKey[] _alternativeKeys;

    private IEnumerator Start()
    {
        yield return Syritro.App.IsReady();

        Button button = GetComponent<Button>();

        if (button != null)
        {
            // Comparison binds tighter than ^, so this is _invert XOR (value > _comparisonValue).
            // With _invert false, a threshold of 0 and a value of 1, the result is true.
            bool enable = _invert ^ App.Instance.SaveData.GetFloat(_saveDataKey.Key) > _comparisonValue;
            if (_alternativeKeys != null)
            {
                foreach (SaveDataKey alternativeKey in _alternativeKeys)
                {
                    // Alternative keys are OR-ed in, so the button is enabled if any single key
                    // passes. With no Button component nothing changes.
                    enable |= _invert ^ App.Instance.SaveData.GetFloat(alternativeKey.Key) > _comparisonValue;
                }
            }

            button.interactable = enable;
        }
    }
}
