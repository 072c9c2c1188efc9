// Stand-in for Unity's coroutines and yield instructions: a coroutine runs to its first yield at
// once, then resumes each frame after Update once what it waits for is done.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Each coroutine keeps a stack of enumerators, so a yielded IEnumerator runs as a nested
    /// routine. Any other yielded value is held until Resume finds its wait over. A finished
    /// coroutine removes itself from its owner's list.
    /// </summary>
    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForSecondsRealtime : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSecondsRealtime(float seconds) { this.seconds = seconds; }
    }

    public class AsyncOperation : YieldInstruction
    {
        public virtual bool isDone { get; internal set; }
        public virtual float progress { get; internal set; }
        public bool allowSceneActivation { get; set; } = true;
    }

    public sealed class Coroutine : YieldInstruction
    {
        private readonly MonoBehaviour owner;
        private readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        private object waitingFor;
        private float waitUntil;
        private int yieldFrame;
        internal bool isDone;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            stack.Push(routine);
        }

        /// <summary>Resumes the coroutine if what it waits for is done.</summary>
        internal void Resume()
        {
            if (isDone || yieldFrame == Time.frameCount) return;
            switch (waitingFor)
            {
                case WaitForSeconds _ when Time.time < waitUntil: return;
                case WaitForSecondsRealtime _ when Time.unscaledTime < waitUntil: return;
                case Coroutine c when !c.isDone: return;
                case AsyncOperation op when !op.isDone: return;
            }
            Step();
        }

        internal void Step()
        {
            while (!isDone)
            {
                IEnumerator top = stack.Peek();
                if (!top.MoveNext())
                {
                    stack.Pop();
                    if (stack.Count == 0) { Finish(); return; }
                    continue;
                }
                object current = top.Current;
                if (current is IEnumerator nested) { stack.Push(nested); continue; }
                waitingFor = current;
                yieldFrame = Time.frameCount;
                if (current is WaitForSeconds w) waitUntil = Time.time + w.seconds;
                if (current is WaitForSecondsRealtime r) waitUntil = Time.unscaledTime + r.seconds;
                return;
            }
        }

        private void Finish()
        {
            isDone = true;
            owner.coroutines.Remove(this);
        }
    }
}
