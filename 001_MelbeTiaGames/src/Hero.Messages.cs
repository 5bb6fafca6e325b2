public partial class Hero
{
    public static partial class Messages
    {
        /// <summary>
        /// Sent when the dialog the hero is waiting on has closed.
        /// </summary>
        public struct DialogClosed
        {
        }

        /// <summary>
        /// Sent when the shrunken hero enters a tiny cave.
        /// </summary>
        public struct HandleTinyCaveEnter
        {
        }

        /// <summary>
        /// Sent from the hammer animation to spawn its area of effect.
        /// </summary>
        public struct SpawnHammerAOE
        {
        }

        /// <summary>
        /// Makes the hero teleport in onto the Baron platform.
        /// </summary>
        public struct TeleportInForBaronPlatform
        {
        }
    }
}
