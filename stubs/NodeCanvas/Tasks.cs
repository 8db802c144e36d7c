// Stand-in for NodeCanvas's task runtime: ActionTask and ConditionTask bound to the owner that runs them (agent, blackboard, OnInit once per agent, OnExecute/OnUpdate/OnStop, OnCheck), with the status kept for the host.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using ParadoxNotion.Design;
using Stubs;
using UnityEngine;

namespace NodeCanvas.Framework
{
    public enum CompactStatus { Failure = 0, Success = 1 }

    public interface ITaskSystem
    {
    }

    public abstract class Task
    {
        internal GraphOwner Owner;
        private Component _initAgent;
        private string _initError;
        private bool _initDone, _validated;

        public Component agent { get; private set; }
        public Blackboard blackboard { get; private set; }
        public virtual Type agentType { get { return null; } }
        public string name { get { var n = GetType().GetCustomAttribute<NameAttribute>(); return n != null ? n.name : GetType().Name; } }
        protected virtual string info { get { return name; } }
        protected string agentInfo { get { return agent != null ? agent.name : "<self>"; } }

        public virtual void OnValidate(ITaskSystem ownerSystem) { }
        protected virtual string OnInit() { return null; }
        protected void Error(string error) { Debug.LogError("Task Error: " + error + " (" + name + ")"); }
        protected Coroutine StartCoroutine(IEnumerator routine) { return Owner.StartCoroutine(routine); }
        protected void StopCoroutine(Coroutine routine) { Owner.StopCoroutine(routine); }
        public override string ToString() { return info; }

        internal bool Bind(GraphOwner owner, GameObject agentObject)
        {
            Owner = owner;
            blackboard = owner.blackboard;
            foreach (var field in GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                var value = field.GetValue(this);
                if (value is BBParameter p) p.bb = blackboard;
                else if (value is IEnumerable<BBParameter> list) foreach (var item in list) if (item != null) item.bb = blackboard;
            }
            var target = agentObject != null ? agentObject : owner.gameObject;
            agent = agentType == null ? (agentObject != null ? agentObject.transform : (Component)owner) : target.GetComponent(agentType);
            if (agentType != null && agent == null)
            {
                Error("Failed to resolve agent to requested type '" + agentType.Name + "' on '" + target.name + "'");
                return false;
            }
            if (!_validated)
            {
                _validated = true;
                OnValidate(owner);
            }
            if (!_initDone || !ReferenceEquals(_initAgent, agent))
            {
                _initDone = true;
                _initAgent = agent;
                _initError = OnInit();
            }
            if (_initError == null) return true;
            Error(_initError);
            return false;
        }
    }

    public abstract class ActionTask : Task
    {
        private float _startTime;
        internal TaskStatus status;

        public bool isRunning { get { return status == TaskStatus.Running; } }
        public float elapsedTime { get { return isRunning ? Time.time - _startTime : 0f; } }

        protected virtual void OnExecute() { }
        protected virtual void OnUpdate() { }
        protected virtual void OnStop() { }
        protected void EndAction() { EndAction(true); }
        protected void EndAction(bool success) { if (isRunning) Finish(success ? TaskStatus.Success : TaskStatus.Failure); }

        internal TaskStatus Begin(GraphOwner owner, GameObject agentObject)
        {
            if (isRunning) return status;
            if (!Bind(owner, agentObject)) return status = TaskStatus.Error;
            status = TaskStatus.Running;
            _startTime = Time.time;
            owner.Running.Add(this);
            OnExecute();
            if (isRunning) OnUpdate();
            return status;
        }

        internal void Tick() { if (isRunning) OnUpdate(); }
        internal void Interrupt() { if (isRunning) Finish(TaskStatus.Resting); }

        private void Finish(TaskStatus result)
        {
            status = result;
            Owner.Running.Remove(this);
            OnStop();
        }
    }

    public abstract class ActionTask<T> : ActionTask where T : class
    {
        public override Type agentType { get { return typeof(T); } }
        public new T agent { get { return base.agent as T; } }
    }

    public abstract class ConditionTask : Task
    {
        public bool invert;

        protected virtual bool OnCheck() { return true; }
        protected virtual void OnDisable() { }

        internal bool Check(GraphOwner owner, GameObject agentObject)
        {
            if (!Bind(owner, agentObject)) return false;
            owner.Checked.Add(this);
            return OnCheck() != invert;
        }

        internal void Disable() { OnDisable(); }
    }

    public abstract class ConditionTask<T> : ConditionTask where T : class
    {
        public override Type agentType { get { return typeof(T); } }
        public new T agent { get { return base.agent as T; } }
    }
}
