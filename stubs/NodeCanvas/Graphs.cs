// Stand-in for NodeCanvas's graphs and owners: GraphOwner/FSMOwner/BehaviourTreeOwner run the tasks the host hands them (Stubs.GraphHost) and an FSM built in code (states, condition, event and on-finish transitions); no graph assets.
using System;
using System.Collections.Generic;
using System.Linq;
using NodeCanvas.StateMachines;
using UnityEngine;

namespace NodeCanvas.Framework
{
    public abstract class Graph : ScriptableObject
    {
        internal virtual void OnStarted(GraphOwner owner) { }
        internal virtual void OnUpdate() { }
        internal virtual void OnStopped() { }
        internal virtual void OnEvent(string eventName) { }
    }

    public abstract class GraphOwner : MonoBehaviour, ITaskSystem
    {
        [SerializeField] private Blackboard _blackboard;
        [NonSerialized] private Graph _active;
        [NonSerialized] private bool _paused;
        [NonSerialized] internal readonly List<ActionTask> Running = new List<ActionTask>();
        [NonSerialized] internal readonly HashSet<ConditionTask> Checked = new HashSet<ConditionTask>();
        [NonSerialized] internal readonly List<string> Sent = new List<string>();

        public abstract Graph graph { get; }
        public Blackboard blackboard
        {
            get { if (_blackboard == null) _blackboard = GetComponent<Blackboard>(); return _blackboard; }
            set { _blackboard = value; }
        }
        public bool isRunning { get { return _active != null; } }
        public bool isPaused { get { return _paused; } }

        public void StartBehaviour()
        {
            _paused = false;
            if (isRunning || graph == null) return;
            _active = graph;
            _active.OnStarted(this);
        }

        /// <summary>
        /// Pausing only stops Update and keeps SendEvent from reaching the FSM; running tasks get
        /// no pause callback, whereas NodeCanvas calls OnPause on running actions.
        /// </summary>
        public void PauseBehaviour() { if (isRunning) _paused = true; }

        public void StopBehaviour()
        {
            var active = _active;
            _active = null;
            _paused = false;
            if (active != null) active.OnStopped();
            foreach (var task in Running.ToList()) task.Interrupt();
            Disable(Checked);
        }

        public void SendEvent(string eventName)
        {
            Sent.Add(eventName);
            if (isRunning && !_paused) _active.OnEvent(eventName);
        }

        private void OnEnable() { StartBehaviour(); }
        private void OnDisable() { StopBehaviour(); }

        private void Update()
        {
            if (_paused) return;
            foreach (var task in Running.ToList()) Guard(task.Tick);
            if (isRunning) Guard(_active.OnUpdate);
        }

        internal void Disable(IEnumerable<ConditionTask> conditions)
        {
            foreach (var condition in conditions.ToList())
                if (Checked.Remove(condition)) Guard(condition.Disable);
        }

        internal static void Guard(Action action)
        {
            try { action(); }
            catch (Exception e) { Debug.LogException(e); }
        }
    }

    public abstract class GraphOwner<T> : GraphOwner where T : Graph
    {
        [SerializeField] private T _graph;

        public T behaviour { get { return _graph; } set { _graph = value; } }
        public override Graph graph { get { return _graph; } }
    }
}

namespace NodeCanvas.StateMachines
{
    using NodeCanvas.Framework;

    public class FSM : Graph
    {
        [NonSerialized] internal readonly List<FSMState> States = new List<FSMState>();
        [NonSerialized] internal GraphOwner Owner;
        [NonSerialized] private FSMState _current;

        public FSMState currentState { get { return _current; } }

        internal override void OnStarted(GraphOwner owner)
        {
            Owner = owner;
            // The first state added through GraphHost.AddState is always the start state here;
            // NodeCanvas enters whichever state is marked as start.
            Enter(States.FirstOrDefault());
        }

        internal override void OnUpdate()
        {
            var state = _current;
            if (state == null || state.CheckTransitions() || !state.Finished) return;
            var next = state.Transitions.Find(t => t.Condition == null && t.Event == null);
            if (next != null) Enter(next.To);
        }

        internal override void OnStopped() { Enter(null); }

        internal override void OnEvent(string eventName)
        {
            var next = _current == null ? null : _current.Transitions.Find(t => t.Event == eventName);
            if (next != null) Enter(next.To);
        }

        internal void Enter(FSMState state)
        {
            var previous = _current;
            _current = state;
            if (previous != null) previous.Exit();
            if (state != null && _current == state) state.Enter();
        }
    }

    public class FSMState
    {
        internal readonly FSM FSM;
        internal readonly List<ActionTask> Actions;
        internal readonly List<Transition> Transitions = new List<Transition>();

        internal FSMState(FSM fsm, string name, IEnumerable<ActionTask> actions)
        {
            FSM = fsm;
            this.name = name;
            Actions = actions.ToList();
        }

        public string name { get; private set; }
        internal bool Finished { get { return Actions.TrueForAll(a => !a.isRunning); } }

        public bool CheckTransitions()
        {
            foreach (var t in Transitions)
                if (t.Condition != null && t.Condition.Check(FSM.Owner, null))
                {
                    FSM.Enter(t.To);
                    return true;
                }
            return false;
        }

        internal void Enter()
        {
            foreach (var action in Actions)
                if (FSM.currentState == this) GraphOwner.Guard(() => action.Begin(FSM.Owner, null));
        }

        internal void Exit()
        {
            foreach (var action in Actions) action.Interrupt();
            FSM.Owner.Disable(Transitions.Where(t => t.Condition != null).Select(t => t.Condition));
        }

        internal class Transition
        {
            internal ConditionTask Condition;
            internal string Event;
            internal FSMState To;
        }
    }

    public class FSMOwner : GraphOwner<FSM> { }
}

namespace NodeCanvas.BehaviourTrees
{
    using NodeCanvas.Framework;

    /// <summary>
    /// Starting it runs nothing, unlike NodeCanvas's behaviour tree, which ticks its node tree each
    /// update; a BehaviourTreeOwner here only drives tasks started through GraphHost.
    /// </summary>
    public class BehaviourTree : Graph { }

    public class BehaviourTreeOwner : GraphOwner<BehaviourTree> { }
}
