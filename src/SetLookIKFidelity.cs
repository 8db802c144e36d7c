using UnityEngine;

/// <summary>
/// Overrides the controller's look IK fidelity while the state is active and restores the saved
/// value on exit. Overlapping states with this behaviour restore in exit order, so the last exit
/// wins.
/// </summary>
public class SetLookIKFidelity : StateMachineBehaviour {


    [SerializeField]
    private float Fidelity;

    private CharController _charController;
    float _oldFidelity;
    public SetLookIKFidelity() {
    }

    // OnStateEnter is called before OnStateEnter is called on any state inside this state machine
    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
        _charController = animator.gameObject.GetComponent<CharController>();
        if ( _charController ) {
            _oldFidelity = _charController.LookIKFidelity;
            _charController.LookIKFidelity = Fidelity;
        }
    }

    // OnStateUpdate is called before OnStateUpdate is called on any state inside this state machine
    public override void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {

    }

    // OnStateExit is called before OnStateExit is called on any state inside this state machine
    public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
        if (_charController ) {
            _charController.LookIKFidelity = _oldFidelity;
        }
    }

    // OnStateMove is called before OnStateMove is called on any state inside this state machine
    public override void OnStateMove(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {

    }

    // OnStateIK is called before OnStateIK is called on any state inside this state machine
    public override void OnStateIK(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {

    }
}
