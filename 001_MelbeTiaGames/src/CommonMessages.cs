// Messages that many kinds of objects send to themselves and their state machines. A namespace,
// so that files may import it or write the messages qualified.
namespace CommonMessages
{
    /// <summary>
    /// Sent once an object has finished initializing, from its LateInitialize.
    /// </summary>
    public struct InitializationCompleted
    {
    }

    /// <summary>
    /// Sent on every frame's Update.
    /// </summary>
    public struct Update
    {
        /// <summary>
        /// The seconds this frame advances the sender, after its own time scale.
        /// </summary>
        public float DeltaTime;
    }

    /// <summary>
    /// Sent on every physics step.
    /// </summary>
    public struct FixedUpdate
    {
    }

    /// <summary>
    /// Sent when a non-looping animation has played to its end.
    /// </summary>
    public struct AnimationCompleted
    {
    }

    /// <summary>
    /// Sent each time a looping animation wraps around.
    /// </summary>
    public struct AnimationLoopCompleted
    {
    }

    /// <summary>
    /// Sent by a <see cref="global::TimerSet"/> to its owner when one of its timers runs out.
    /// </summary>
    public struct TimerCompleted
    {
        /// <summary>
        /// The ID the timer was started with.
        /// </summary>
        public string TimerId;

        /// <summary>
        /// The set that ran the timer, to tell apart owners with several sets.
        /// </summary>
        public TimerSet TimerSet;
    }
}
