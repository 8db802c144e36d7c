/*
 * Picks one action type at random, weighted by each option's probability.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


public class OptionRandomizer : MonoBehaviour {
    public enum ActionType {
        None,
        Peek,
        Run,
        Shoot,
        AttackMelee,
        Taunt,
        Escape
    }

    public class ActionOption {
        private ActionType _type;
        private float _probability;
        public ActionOption(ActionType type, float probability ) {
            _type = type;
            _probability = probability;
        }
        
        public ActionType Type {
            get {
                return _type;
            }
            set {
                _type = value;
            }
        }

        public float Probability {
            get {
                return _probability;
            }
            set {
                _probability = value;
            }
        }
    }


    public OptionRandomizer() {
        
    }

    public ActionOption CreateOption(ActionType type, float probability) {
        return new ActionOption( type, probability);
    }

    // parameter normalize: 전체 확률이 1이 되지 않더라도 옵션들은 계산된다.
    public ActionType GetRandomOption(List<ActionOption> actionOptions, bool normalize) {
        // Weights are divided by their sum and accumulated until the running total reaches the
        // draw in 0..1. Example: Peek 2, Run 1 and Shoot 1 sum to 4; a draw of 0.6 passes Peek at
        // 0.5 and stops at Run with 0.75.
        float rnd = UnityEngine.Random.value;
        if (normalize) {
            float fullEnergy = 0;
            for (int i = 0; i < actionOptions.Count; i++) {
                fullEnergy += actionOptions[i].Probability;
            }
            float unitEnergy = 1f / fullEnergy;
            float sumPorbability = 0;
            for (int i = 0; i < actionOptions.Count; i++) {
                ActionOption currentOption = actionOptions[i];
                sumPorbability += currentOption.Probability * unitEnergy;
                if (sumPorbability >= rnd) {
                    return currentOption.Type;
                }
            }
        }
        // Reached when normalize is false, when the list is empty, or when no running total
        // reaches the draw.
        return ActionType.None;
    }
}
