using UnityEngine;

/// <summary>
/// Turns look IK off while the state is active and back on when it exits. The controller is cached
/// on enter, so one shared behaviour instance serves only one animator correctly at a time.
/// </summary>
public class DeactivateLookIK : StateMachineBehaviour {
    private CharController _charController;

    public DeactivateLookIK() {
    }


    // OnStateEnter is called before OnStateEnter is called on any state inside this state machine
    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
        _charController = animator.gameObject.GetComponent<CharController>();
        if (_charController) {
            _charController.UseLookIKCounter = false;
        }
    }

    // OnStateUpdate is called before OnStateUpdate is called on any state inside this state machine
    public override void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {

    }

    // OnStateExit is called before OnStateExit is called on any state inside this state machine
    public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
        if (_charController) {
            _charController.UseLookIKCounter = true;
        }
    }

    // OnStateMove is called before OnStateMove is called on any state inside this state machine
    public override void OnStateMove(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {

    }

    // OnStateIK is called before OnStateIK is called on any state inside this state machine
    public override void OnStateIK(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {

    }

}
