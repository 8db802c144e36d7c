/*
 * Collect marks this item's key true in save data, shows "collected/total" as a subtitle for six
 * seconds, and sets a reward flag once every item in the list is collected. It first waits for the
 * app if no instance exists yet.
 */
using System.Collections;
using JetBrains.Annotations;
using Syritro;
using UnityEngine;

public class SixDofCollectable : MonoBehaviour
{
	[SerializeField]
	private SaveDataList _list = null;
	[SerializeField]
	private SixDofKey _key = null;
	[SerializeField]
	private string _easterObjectkey = "INV_owl_trophy";

	public void Collect()
	{
		StartCoroutine(CollectRoutine());
	}

	private IEnumerator CollectRoutine()
	{
		if (App.Instance == null)
		{
			yield return App.IsReady();
		}

		SaveData saveData = App_Base<DollyApp>.Instance.SaveData;

		_key.Set(saveData, true);
		string displayString = string.Format("{0}/{1}", _list.GetCollectedCount(saveData), _list.Count);
		App_Base<DollyApp>.Instance.Player.SubtitleManager.SetText(displayString, 6f);

		if (_list.GetCollectedCount(saveData) == _list.Count)
		{
			saveData.SetBool(_easterObjectkey, true, true);
		}
	}
}
