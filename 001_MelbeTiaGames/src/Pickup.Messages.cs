public partial class Pickup
{
    public static partial class Messages
    {
        /// <summary>
        /// Sent when the pickup has reached the one acquiring it.
        /// </summary>
        public struct LerpComplete
        {
        }
    }
}
