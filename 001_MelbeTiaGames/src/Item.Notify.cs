public partial class Item
{
    public static partial class Notify
    {
        /// <summary>
        /// Sent to the owner when the charge of the item has reached its next level.
        /// </summary>
        public struct ChargeLeveledUp
        {
        }

        /// <summary>
        /// Sent to the owner when the perfect timing window of the item has started.
        /// </summary>
        public struct PerfectWindowStarted
        {
        }
    }
}
