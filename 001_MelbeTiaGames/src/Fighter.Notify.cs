public partial class Fighter
{
    public static partial class Notify
    {
        /// <summary>
        /// Sent when a fighter has finished turning its acid on or off.
        /// </summary>
        public struct AcidStatusChangeCompleted
        {
        }

        /// <summary>
        /// Sent when a body slam hits the ground.
        /// </summary>
        public struct BodySlamImpacted
        {
        }

        /// <summary>
        /// Sent when a fighter has finished burrowing or unburrowing.
        /// </summary>
        public struct BurrowActionCompleted
        {
        }

        /// <summary>
        /// Sent to the brain when the enraged moment of a boss is over.
        /// </summary>
        public struct EnrageMomentComplete
        {
        }

        /// <summary>
        /// Sent when a fighter has finished resting.
        /// </summary>
        public struct FinishedResting
        {
        }

        /// <summary>
        /// Sent when a fighter received a hit that kills it.
        /// </summary>
        public struct ReceivedLethalHit
        {
        }

        /// <summary>
        /// Sent when a fighter has finished sinking or coming back up.
        /// </summary>
        public struct SinkActionCompleted
        {
        }

        /// <summary>
        /// Sent when a fighter has finished teleporting.
        /// </summary>
        public struct TeleportCompleted
        {
        }

        /// <summary>
        /// Sent when a companion has vacuumed up a muck tile.
        /// </summary>
        public struct VacuumedMuckTile
        {
        }
    }
}
