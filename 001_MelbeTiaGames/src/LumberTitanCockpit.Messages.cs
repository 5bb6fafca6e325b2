public partial class LumberTitanCockpit
{
    public static partial class Messages
    {
        /// <summary>
        /// Makes the cockpit angry.
        /// </summary>
        public struct GetAngry
        {
        }

        /// <summary>
        /// Calms the cockpit down.
        /// </summary>
        public struct StopBeingAngry
        {
        }
    }
}
