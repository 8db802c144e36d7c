/*
 * A save-data key asset that also names the scene to go to next.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Syritro/SceneCompleteDataKey")]
public class SceneCompleteSaveKey : SaveDataKey
{
    public string NextScene;
}
