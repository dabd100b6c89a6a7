// Stand-in for the engine (UnityEngine): coroutines and the yield instructions.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public sealed class WaitForFixedUpdate : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current { get { return null; } }
        public bool MoveNext() { return keepWaiting; }
        public void Reset() { }
    }

    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        readonly float until;
        public WaitForSecondsRealtime(float time) { until = Time.realtimeSinceStartup + time; }
        public override bool keepWaiting { get { return Time.realtimeSinceStartup < until; } }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly System.Func<bool> predicate;
        public WaitUntil(System.Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting { get { return !predicate(); } }
    }

    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal readonly string methodName;
        internal bool done;
        object waitingFor;
        Engine.Wait phase;
        int readyFrame;
        float readyTime;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            this.owner = owner;
            this.methodName = methodName;
            stack.Push(routine);
        }

        internal bool Runs(IEnumerator routine) { return stack.Contains(routine); }

        /// <summary>Records what the coroutine waits for after it yielded y.</summary>
        internal void Yield(object y)
        {
            waitingFor = y;
            phase = y is WaitForEndOfFrame ? Engine.Wait.EndOfFrame : y is WaitForFixedUpdate ? Engine.Wait.FixedUpdate : Engine.Wait.Frame;
            readyFrame = Time.frameCount + (phase == Engine.Wait.Frame ? 1 : 0);
            WaitForSeconds w = y as WaitForSeconds;
            readyTime = w != null ? Time.time + w.seconds : 0f;
        }

        internal bool Ready(Engine.Wait now)
        {
            if (now != phase || Time.frameCount < readyFrame) return false;
            if (waitingFor is WaitForSeconds) return Time.time >= readyTime;
            Coroutine other = waitingFor as Coroutine;
            if (other != null) return other.done;
            AsyncOperation op = waitingFor as AsyncOperation;
            if (op != null) return op.isDone;
            return true;
        }
    }
}
