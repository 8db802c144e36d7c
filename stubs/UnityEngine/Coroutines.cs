// Stand-in for Unity's coroutines and yield instructions, run by the host loop (Stubs.Host).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Stubs;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour Owner;
        internal IEnumerator Root;
        internal readonly Stack<IEnumerator> Stack = new Stack<IEnumerator>();
        internal object Waiting;
        internal float ResumeAt;
        internal int LastStepFrame = -1;
        internal bool Done, Stepping;
        internal readonly List<Coroutine> Waiters = new List<Coroutine>();
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float Seconds;
        public WaitForSeconds(float seconds) { Seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current { get { return null; } }
        public bool MoveNext() { return keepWaiting; }
        public virtual void Reset() { }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        private readonly Func<bool> _predicate;
        public WaitUntil(Func<bool> predicate) { _predicate = predicate; }
        public override bool keepWaiting { get { return !_predicate(); } }
    }

    public class AsyncOperation : YieldInstruction
    {
        internal readonly List<Coroutine> Waiters = new List<Coroutine>();
        /// <summary>
        /// Only isDone exists here, while Unity's AsyncOperation also has progress, priority,
        /// allowSceneActivation and a completed event.
        /// </summary>
        public bool isDone { get; private set; }

        internal void Complete()
        {
            if (isDone) return;
            isDone = true;
            Coroutines.ResumeWaiters(Waiters);
        }
    }
}

namespace Stubs
{
    using UnityEngine;

    /// <summary>The coroutine scheduler: a routine runs at once up to its first yield, then from the host loop.</summary>
    internal static class Coroutines
    {
        internal static readonly List<Coroutine> Running = new List<Coroutine>();

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var co = new Coroutine { Owner = owner, Root = routine };
            co.Stack.Push(routine);
            Running.Add(co);
            Step(co);
            return co;
        }

        internal static void Stop(Coroutine co) { if (co != null) Finish(co, false); }
        internal static void StopAll(MonoBehaviour owner) { foreach (var co in Running.Where(c => c.Owner == (object)owner).ToList()) Finish(co, false); }

        private static void Finish(Coroutine co, bool resumeWaiters)
        {
            if (co.Done) return;
            co.Done = true;
            Running.Remove(co);
            ResumeWaiters(co.Waiters);
        }

        internal static void ResumeWaiters(List<Coroutine> waiters)
        {
            var list = waiters.ToList();
            waiters.Clear();
            foreach (var w in list)
                if (!w.Done) { w.Waiting = null; Step(w); }
        }

        /// <summary>Runs the routine until it yields something that makes it wait.</summary>
        internal static void Step(Coroutine co)
        {
            if (co.Done || co.Stepping) return;
            co.Stepping = true;
            co.LastStepFrame = Time.frameCount;
            try
            {
                co.Waiting = null;
                while (!co.Done)
                {
                    var top = co.Stack.Peek();
                    bool more;
                    try { more = top.MoveNext(); }
                    catch (Exception e)
                    {
                        Debug.LogException(e, co.Owner);
                        Finish(co, true);
                        return;
                    }
                    if (!more)
                    {
                        co.Stack.Pop();
                        if (co.Stack.Count == 0) { Finish(co, true); return; }
                        continue;
                    }
                    var y = top.Current;
                    switch (y)
                    {
                        case Coroutine other:
                            if (other.Done) { co.Waiting = WaitNextFrame; return; }
                            other.Waiters.Add(co);
                            co.Waiting = other;
                            return;
                        case AsyncOperation op:
                            if (op.isDone) { co.Waiting = WaitNextFrame; return; }
                            op.Waiters.Add(co);
                            co.Waiting = op;
                            return;
                        case WaitForSeconds w:
                            co.ResumeAt = Time.time + w.Seconds;
                            co.Waiting = w;
                            return;
                        case WaitForEndOfFrame e:
                            co.Waiting = e;
                            return;
                        case CustomYieldInstruction c:
                            if (!c.keepWaiting) { co.Waiting = WaitNextFrame; return; }
                            co.Waiting = c;
                            return;
                        case IEnumerator nested:
                            co.Stack.Push(nested);
                            continue;
                        default:
                            co.Waiting = WaitNextFrame;
                            return;
                    }
                }
            }
            finally { co.Stepping = false; }
        }

        private static readonly object WaitNextFrame = new object();

        /// <summary>The host loop's pass after Update: routines that waited a frame, a time or a condition go on.</summary>
        internal static void RunFramePass(int frame)
        {
            foreach (var co in Running.ToList())
            {
                if (co.Done || co.Owner == null) { if (!co.Done && co.Owner == null) Finish(co, true); continue; }
                if (co.LastStepFrame == frame) continue;
                switch (co.Waiting)
                {
                    case WaitForSeconds _: if (Time.time + 1e-6f >= co.ResumeAt) Step(co); break;
                    case CustomYieldInstruction c: if (!c.keepWaiting) Step(co); break;
                    case WaitForEndOfFrame _: case Coroutine _: case AsyncOperation _: break;
                    default: Step(co); break;
                }
            }
        }

        internal static void RunEndOfFramePass()
        {
            foreach (var co in Running.Where(c => c.Waiting is WaitForEndOfFrame).ToList())
                if (!co.Done) Step(co);
        }
    }
}
