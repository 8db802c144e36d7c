/*
 * Sets one Animator parameter when TriggerAnimation is called. The parameter kind is chosen by
 * triggerType, the parameter name comes from triggerName, and the bool or float value comes from
 * the matching field.
 */
using UnityEngine;


public class TriggerAnimator : MonoBehaviour {

    public enum TriggerType { 
        
        Bool,
        Trigger,
        Float

    }

    public Animator animator;
    public TriggerType triggerType;

    /// <summary>
    /// Must name a parameter on the assigned Animator; the default placeholder name will not match
    /// one unless the Animator defines it.
    /// </summary>
    public string triggerName = "none";
    public bool boolTrigger;

    public float floatTrigger;

    public void TriggerAnimation() { 

        // Only the field that matches the chosen type is used. A Trigger uses neither boolTrigger
        // nor floatTrigger.
        switch (triggerType) {

            case TriggerType.Bool:
                BoolTrigger();
                break;

            case TriggerType.Trigger:
                TriggerTrigger();
                break;

            case TriggerType.Float:
                FloatTrigger();
                break;
        }    
    }

    private void BoolTrigger() { 

        animator.SetBool(triggerName, boolTrigger);
    }

    private void TriggerTrigger() {

        animator.SetTrigger(triggerName);
    }

    private void FloatTrigger() { 

        animator.SetFloat(triggerName, floatTrigger);
    }
}
