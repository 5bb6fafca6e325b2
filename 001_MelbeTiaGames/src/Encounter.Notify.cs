public partial class Encounter
{
    public static class Notify
    {
        /// <summary>
        /// Sent when the encounter has been won.
        /// </summary>
        public struct Succeeded
        {
        }

        /// <summary>
        /// Sent when the encounter has been lost.
        /// </summary>
        public struct Failed
        {
        }
    }
}
