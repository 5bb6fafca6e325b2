// Stand-in for the Unity engine's Coroutine: a running coroutine, as scheduled by the frame loop.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// A coroutine started by <see cref="MonoBehaviour.StartCoroutine(IEnumerator)"/>; yielding it waits until it ends.
    /// </summary>
    public sealed class Coroutine : YieldInstruction
    {
        internal Coroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            this.Owner = owner;
            this.Routine = routine;
            this.MethodName = methodName;
            this.Stack.Push(routine);
        }

        internal MonoBehaviour Owner { get; }

        internal IEnumerator Routine { get; }

        internal string MethodName { get; }

        /// <summary>The enumerators being run: the routine and the nested ones it yielded.</summary>
        internal Stack<IEnumerator> Stack { get; } = new Stack<IEnumerator>();

        /// <summary>The coroutines waiting for this one to end.</summary>
        internal List<Coroutine> Waiters { get; } = new List<Coroutine>();

        internal bool IsDone { get; set; }

        internal WaitKind Wait { get; set; }

        internal int WaitFrame { get; set; }

        internal int WaitPass { get; set; }

        internal double ResumeAt { get; set; }

        internal Coroutine Awaited { get; set; }

        internal AsyncOperation Operation { get; set; }
    }

    /// <summary>What a coroutine waits for.</summary>
    internal enum WaitKind
    {
        None,
        NextFrame,
        Seconds,
        FixedUpdate,
        EndOfFrame,
        Coroutine,
        Operation,
    }
}
