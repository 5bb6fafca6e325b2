public partial class Energy
{
    public static class Notify
    {
        /// <summary>
        /// Sent when energy was consumed and some is left.
        /// </summary>
        public struct EnergyConsumed
        {
        }

        /// <summary>
        /// Sent when energy was consumed and none is left.
        /// </summary>
        public struct EnergyDepleted
        {
        }

        /// <summary>
        /// Sent when energy was gained and the energy is not yet full.
        /// </summary>
        public struct EnergyGained
        {
        }

        /// <summary>
        /// Sent when energy was gained and the energy is full.
        /// </summary>
        public struct EnergyFull
        {
        }
    }
}
