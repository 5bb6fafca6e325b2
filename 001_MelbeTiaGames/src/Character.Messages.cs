public partial class Character
{
    public static partial class Messages
    {
        /// <summary>
        /// Sent every update, after the brain, so the states can act on what the character wants to do.
        /// </summary>
        public struct CheckChangeStates
        {
        }
    }
}
