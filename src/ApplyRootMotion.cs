using UnityEngine;

/// <summary>
/// Applies only the chosen parts of the animator's root motion to the transform on each state
/// update, leaving the other axes under script control.
/// </summary>
public class ApplyRootMotion : StateMachineBehaviour {

    [SerializeField]
    private bool Rotation;
    [SerializeField]
    private bool PositionY;
    [SerializeField]
    private bool PositionXZ;


    public ApplyRootMotion() {
    }

    // OnStateEnter is called before OnStateEnter is called on any state inside this state machine
    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {

    }

    // OnStateUpdate is called before OnStateUpdate is called on any state inside this state machine
    public override void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
        if (Rotation) {
            animator.transform.rotation *= animator.deltaRotation;
        }

        if (PositionY) {
            // Vertical and horizontal deltas are split so each can be enabled alone.
            animator.transform.position += new Vector3(0, animator.deltaPosition.y, 0);
        }
        if (PositionXZ) {
            animator.transform.position += new Vector3(animator.deltaPosition.x, 0, animator.deltaPosition.z);
        }
    }

    // OnStateExit is called before OnStateExit is called on any state inside this state machine
    public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
    }

    // OnStateMove is called before OnStateMove is called on any state inside this state machine
    public override void OnStateMove(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {

    }

    // OnStateIK is called before OnStateIK is called on any state inside this state machine
    public override void OnStateIK(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {

    }


}
