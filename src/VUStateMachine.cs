using UnityEngine;

/// <summary>
/// The scanner's VU meter: each change of state fires the animator trigger named after it.
/// </summary>
public class VUStateMachine
{
    public enum VUState
    {
        Default,
        Right,
        Left,
        Wrong
    }

    private readonly Animator _animator;
    private VUState _state = VUState.Default;

    public VUStateMachine(Animator animator)
    {
        _animator = animator;
    }

    public void ChangeState(VUState state)
    {
        if (state == _state)
        {
            return;
        }
        _state = state;
        _animator.SetTrigger(state.ToString());
    }
}
