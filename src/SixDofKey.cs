/*
 * A save-data key asset that reads and writes a bool under its Key.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Syritro/6DofDataKey")]
public class SixDofKey : SaveDataKey
{
	public void Set(SaveData saveData, bool val)
	{
		saveData.SetBool(Key, val, true);
	}

	public bool Get(SaveData saveData)
	{
		return saveData.GetBool(Key);
	}
}
