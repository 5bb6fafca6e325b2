// Stand-in for the Unity engine's AsyncOperation: a scene load or unload that finishes on a later frame.
namespace UnityEngine
{
    /// <summary>
    /// An operation run over frames; a coroutine yielding it waits until it is done.
    /// </summary>
    public class AsyncOperation : YieldInstruction
    {
        /// <summary>True once the operation has finished.</summary>
        public bool isDone { get; internal set; }
    }
}
