/*
 * Asset holding a list of keys. GetCollectedCount counts how many of them return true from Get
 * against the given save data.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(menuName = "Studio/SaveDataListKey")]
[System.Serializable]
public class SaveDataList : ScriptableObject
{
	public List<SixDofKey> DataKeyList = new List<SixDofKey>();

	public int Count { get { return DataKeyList.Count; } }
	
    public int GetCollectedCount(SaveData saveData)
	{
        int counter = 0;

        foreach (SixDofKey dataKey in DataKeyList)
        {
            if (dataKey.Get(saveData))
            {
                counter++;
            }
        }
        return counter;
	}
}
