public partial class Baron
{
    public static partial class Messages
    {
        /// <summary>
        /// Starts the Baron attacking on his own.
        /// </summary>
        public struct HACKStartAutoAttacking
        {
        }

        /// <summary>
        /// Teleports the Baron to the bullet hell point of his encounter.
        /// </summary>
        public struct PerformTeleportForBulletHell
        {
        }

        /// <summary>
        /// Teleports the Baron to a spot to cast from.
        /// </summary>
        public struct PerformTeleportForCast
        {
        }

        /// <summary>
        /// Makes the Baron turn around in his intro cinematic.
        /// </summary>
        public struct PlayIntroCineTurnAround
        {
        }
    }
}
