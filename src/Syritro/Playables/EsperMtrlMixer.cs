/*
 * Each frame, weights every clip's Value by its input weight, sums the results per parameter name,
 * and pushes each sum to the bound EsperMaterialController; it does nothing when the binding is
 * not that controller.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Playables;

namespace Syritro.Playables
{
  [Serializable]
  public class EsperMtrlMixer : PlayableBehaviour
  {
    public override void ProcessFrame(Playable playable, FrameData info, object playerData) {
      var controller = playerData as EsperMaterialController;
      if (!controller) {
        return;
      }
      int inputCount = playable.GetInputCount();
      var sumTable = new Dictionary<string, float>();
      for (int i = 0; i < inputCount; i++) {
        ScriptPlayable<EsperMtrlBehaviour> inputPlayable = (ScriptPlayable<EsperMtrlBehaviour>)playable.GetInput(i);
        EsperMtrlBehaviour input = inputPlayable.GetBehaviour();

        // Sum up the properties from the clips
        float inputWeight = playable.GetInputWeight(i);
        string param = input.Parameter;
        if (param != string.Empty) {
          if (!sumTable.ContainsKey(param)) {
            sumTable.Add(param, 0.0f);
          }
          // Example: two clips on one parameter with values 1 and 3 at weights 0.25 and 0.75 give
          // 0.25 + 2.25 = 2.5.
          sumTable[param] += inputWeight * input.Value;
        }
      }

      // And now assign the properties
      foreach (var pair in sumTable) {
        // Parameter and Value are set before each UpdateParameter call, once per distinct name.
        controller.Parameter = pair.Key;
        controller.Value = pair.Value;
        controller.UpdateParameter();
      }
    }
  }
}
