using UnityEngine;
using System.Collections;
using ParadoxNotion.Design;
using NodeCanvas.Framework;

namespace NodeCanvas.Tasks.Actions {
  [Category("Syritro/Character")]
  public class WaitForAnimatorState : ActionTask<Animator> {
    public int Layer;
    public string StateName;
    public BBParameter<string> StateName2;
    public bool FinishedTransition;
    public bool Finished;
    public bool Exit;
    public bool EnterAndExit;
    public bool Indexed;
    public BBParameter<int> Index;

    private Coroutine _routine;

    protected override void OnExecute()
    {
      _routine = StartCoroutine(OnExecuteRoutine());
    }

    /// <summary>
    /// Stops the wait if the task is stopped from outside, so the coroutine cannot call EndAction
    /// later.
    /// </summary>
    protected override void OnStop() {
      if (_routine != null) {
        StopCoroutine(_routine);
      }
    }

    private IEnumerator OnExecuteRoutine() {
      if (agent)
      {
        // StateName takes priority; StateName2 from the blackboard is used only when StateName is
        // empty.
        var nameParam = string.IsNullOrEmpty(StateName) ? StateName2.value : StateName;
        // Indexed names add a two-digit suffix, e.g. "Loop" with Index 3 becomes "Loop_03".
        var stateName = Indexed ? nameParam + string.Format("_{0:00}", Index.value) : nameParam;

        // Wait until we've entered the state
        yield return new WaitUntil(() => agent.GetCurrentAnimatorStateInfo(Layer).IsName(stateName));
        if (FinishedTransition)
        {
          yield return new WaitUntil(() => !agent.IsInTransition(Layer));
        }

        if (Exit) {
          yield return new WaitUntil(() => !agent.GetCurrentAnimatorStateInfo(Layer).IsName(stateName));
        }
        else {
          // Wait until we've reached some condition in this state
          yield return new WaitUntil(() => agent.GetCurrentAnimatorStateInfo(Layer).IsName(stateName));
          if (Finished) {
            // Also stops if the state is left before normalizedTime reaches 1, so a state that is
            // cut short cannot leave it waiting.
            yield return new WaitUntil(() => !agent.GetCurrentAnimatorStateInfo(Layer).IsName(stateName) || agent.GetCurrentAnimatorStateInfo(Layer).normalizedTime >= 1.0f);
          }

          // EnterAndExit (loop):
          // - Waits for the state to be entered and exited
          // - handy for node pairs as it allows us to wait without having the scene leave the timed node.
          // - e.g. ANIMATOR/BLAST/BlowOff.Start_01 -> ANIMATOR/BLAST/Loop_01_TL.Start_01 -> ANIMATOR/BLAST/Loop_01_TL.End_01 -> ANIMATOR/BLAST/BlowOff.Stop_01
          if (EnterAndExit) {
            yield return new WaitUntil(() => !agent.GetCurrentAnimatorStateInfo(Layer).IsName(stateName));
          }
        }
        EndAction(true);
      }
      else
      {
        EndAction(false);
      }
    }
  }
}
