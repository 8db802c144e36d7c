using UnityEngine;

/// <summary>
/// Sets the facial animation on state enter, by name or by clip, and clears it on exit with a null
/// clip on the same layer.
/// </summary>
public class SetFacialAnimation : StateMachineBehaviour {
    public AnimationClip FacialAnimationClip;
    public string FacialAnimationName;
    public bool NameBased = true;

    public SetFacialAnimation() {
    }

    // OnStateEnter is called before OnStateEnter is called on any state inside this state machine
    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
        CharController controller = animator.GetComponent<CharController>();
        if (controller) {
            if (NameBased) {
                controller.SetFacialAnimationString(FacialAnimationName, layerIndex);
            } else {
                controller.SetFacialAnimation(FacialAnimationClip, layerIndex);
            }
        }
    }


    // OnStateExit is called before OnStateExit is called on any state inside this state machine
    public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {

        CharController controller = animator.GetComponent<CharController>();
        if (controller) {
            controller.SetFacialAnimation(null, layerIndex);
        }
    }
}
