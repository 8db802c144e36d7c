/*
 * Asset whose Key is the override string when it is non-empty, otherwise the hidden serialized id.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Studio/SaveDataKey")]
public class SaveDataKey : ScriptableObject
{
    [HideInInspector, SerializeField] private string _id;
    [SerializeField] private string _overrideKey;

    public string Key
    {
        get { return !string.IsNullOrEmpty(_overrideKey) ? _overrideKey : _id; }
    }
}
