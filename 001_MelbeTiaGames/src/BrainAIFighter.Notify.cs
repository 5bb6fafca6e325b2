public partial class BrainAIFighter
{
    public static partial class Notify
    {
        /// <summary>
        /// Sent when the custom task being run has completed.
        /// </summary>
        public struct TaskCustomCompleted
        {
        }
    }
}
