public partial class BrainAIFighter
{
    public static partial class Messages
    {
        /// <summary>
        /// Asks the brain to queue up its goals.
        /// </summary>
        public struct AddGoals
        {
        }

        /// <summary>
        /// Makes the brain drop the goal it is working on.
        /// </summary>
        public struct ForgetCurrentGoal
        {
        }
    }
}
