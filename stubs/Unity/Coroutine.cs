// Stand-in for the Unity engine's coroutines and yield instructions, stepped by the frame loop.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        readonly MonoBehaviour owner;
        readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        Func<bool> waiting;
        internal IEnumerator Root { get; }
        internal bool Done { get; private set; }

        internal Coroutine(MonoBehaviour owner, IEnumerator routine) { this.owner = owner; Root = routine; stack.Push(routine); }

        internal void Stop() { Done = true; stack.Clear(); }

        /// <summary>Runs the routine until its next wait that is not yet over.</summary>
        internal void Step()
        {
            if (Done) return;
            if (waiting != null)
            {
                if (waiting()) return;
                waiting = null;
            }
            while (stack.Count > 0 && !Done)
            {
                var top = stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); Stop(); return; }
                if (Done) return;
                if (!more) { stack.Pop(); continue; }
                var y = top.Current;
                switch (y)
                {
                    case null: waiting = Frames(1); return;
                    case WaitForSeconds w: waiting = Until(Time.time + w.seconds, () => Time.time); return;
                    case WaitForSecondsRealtime w: waiting = Until(Time.realtimeSinceStartup + w.waitTime, () => Time.realtimeSinceStartup); return;
                    // Both resume on the next frame's coroutine pass, unlike Unity, where
                    // WaitForEndOfFrame resumes at the end of the same frame and
                    // WaitForFixedUpdate after the next FixedUpdate.
                    case WaitForEndOfFrame _: case WaitForFixedUpdate _: waiting = Frames(1); return;
                    case Coroutine c: if (!c.Done) { waiting = () => !c.Done; return; } continue;
                    case CustomYieldInstruction cy: if (cy.keepWaiting) { waiting = () => cy.keepWaiting; return; } continue;
                    case IEnumerator nested: stack.Push(nested); continue;
                    case AsyncOperation op: if (!op.isDone) { waiting = () => !op.isDone; return; } continue;
                    // A Task is waited on until it completes here, whereas Unity does not treat a
                    // Task as a yield instruction and resumes the coroutine on the next frame.
                    case System.Threading.Tasks.Task task: if (!task.IsCompleted) { waiting = () => !task.IsCompleted; return; } continue;
                    default: waiting = Frames(1); return;
                }
            }
            if (stack.Count == 0) Done = true;
        }

        static Func<bool> Frames(int n) { int target = Time.frameCount + n; return () => Time.frameCount < target; }
        static Func<bool> Until(float at, Func<float> now) => () => now() < at - 1e-5f;
    }

    public sealed class WaitForSeconds : YieldInstruction { internal readonly float seconds; public WaitForSeconds(float seconds) => this.seconds = seconds; }
    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public sealed class WaitForFixedUpdate : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }

    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        float until = -1f;
        public float waitTime { get; set; }
        public WaitForSecondsRealtime(float time) => waitTime = time;
        public override bool keepWaiting
        {
            get
            {
                if (until < 0f) until = Time.realtimeSinceStartup + waitTime;
                bool wait = Time.realtimeSinceStartup < until - 1e-5f;
                if (!wait) until = -1f;
                return wait;
            }
        }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> predicate;
        public WaitUntil(Func<bool> predicate) => this.predicate = predicate;
        public override bool keepWaiting => !predicate();
    }

    public sealed class WaitWhile : CustomYieldInstruction
    {
        readonly Func<bool> predicate;
        public WaitWhile(Func<bool> predicate) => this.predicate = predicate;
        public override bool keepWaiting => predicate();
    }

    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; } = true;
        public float progress => isDone ? 1f : 0f;
        public event Action<AsyncOperation> completed;
        internal void Complete() { isDone = true; completed?.Invoke(this); }
    }
}
