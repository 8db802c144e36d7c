/*
 * After the app is ready, compares the saved float under the key with the threshold once: strictly
 * greater invokes OnTrue, and anything else, including equal, invokes OnFalse.
 */
using System.Collections;
using JetBrains.Annotations;
using Syritro;
using UnityEngine;
using UnityEngine.Events;

public class SaveDataListener : MonoBehaviour
{
	[UsedImplicitly, SerializeField]
	private SaveDataKey _saveDataKey = null;
	[UsedImplicitly, SerializeField]
	private float _comparisonValue = 0f;
	public UnityEvent OnTrue;
	public UnityEvent OnFalse;

	private IEnumerator Start()
	{
		yield return App.IsReady();

		if(App_Base<DollyApp>.Instance.SaveData.GetFloat(_saveDataKey.Key) > _comparisonValue)
		{
			OnTrue.Invoke();
		}
		else
		{
			OnFalse.Invoke();
		}
	}
}
