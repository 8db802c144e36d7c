// Host-side entry to the NodeCanvas stand-in: runs tasks and checks conditions on an owner, reads their status and the events sent, and builds an FSM in code.
using System.Collections.Generic;
using NodeCanvas.Framework;
using NodeCanvas.StateMachines;
using UnityEngine;

namespace Stubs
{
    public enum TaskStatus { Resting, Running, Success, Failure, Error }

    public static class GraphHost
    {
        public static TaskStatus Run(GraphOwner owner, ActionTask task, GameObject agent = null) { return task.Begin(owner, agent); }


        public static TaskStatus Status(ActionTask task) { return task.status; }

        public static bool Check(GraphOwner owner, ConditionTask condition, GameObject agent = null) { return condition.Check(owner, agent); }

        public static IList<string> Events(GraphOwner owner) { return owner.Sent.AsReadOnly(); }

        public static FSMState AddState(FSM fsm, string name, params ActionTask[] actions)
        {
            var state = new FSMState(fsm, name, actions);
            fsm.States.Add(state);
            return state;
        }

        public static void AddTransition(FSMState from, FSMState to, ConditionTask condition = null, string eventName = null)
        {
            from.Transitions.Add(new FSMState.Transition { Condition = condition, Event = eventName, To = to });
        }
    }
}
