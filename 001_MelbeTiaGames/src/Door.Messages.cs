public partial class Door
{
    public static class Messages
    {
        /// <summary>
        /// Opens the door.
        /// </summary>
        public struct Open
        {
        }

        /// <summary>
        /// Opens the door without playing its opening.
        /// </summary>
        public struct OpenImmediately
        {
        }

        /// <summary>
        /// Closes the door.
        /// </summary>
        public struct Close
        {
        }

        /// <summary>
        /// Closes the door without playing its closing.
        /// </summary>
        public struct CloseImmediately
        {
        }

        /// <summary>
        /// Unlocks the door.
        /// </summary>
        public struct Unlock
        {
        }

        /// <summary>
        /// Locks the door until it is sent Unlock.
        /// </summary>
        public struct LockForManualUnlock
        {
        }
    }
}
