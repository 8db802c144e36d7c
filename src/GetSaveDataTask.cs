/*
 * A NodeCanvas action that waits for the app to be ready, reads a float from the save data under
 * the chosen key, stores it converted to the blackboard variable's type, and ends.
 */
using System;
using System.Collections;
using JetBrains.Annotations;
using NodeCanvas.Framework;
using ParadoxNotion.Design;
using UnityEngine.UI;
using Syritro;
using App = DollyApp;

[Category("Syritro/SaveData")]
public class GetSaveDataTask<T> : ActionTask where T : IConvertible
{
    [BlackboardOnly, UsedImplicitly] public BBParameter<T> SaveIndexAs;
    [UsedImplicitly] public SaveDataKey SaveDataKey;

    protected override void OnExecute()
    {
        StartCoroutine(SaveData());
    }

    private IEnumerator SaveData()
    {
        yield return App.IsReady();
        // Convert.ChangeType rounds to nearest even for integer targets: 2.5 becomes 2 and 3.5
        // becomes 4.
        SaveIndexAs.value = (T) Convert.ChangeType(App.Instance.SaveData.GetFloat(SaveDataKey.Key), SaveIndexAs.varType);
        EndAction();
    }
}
