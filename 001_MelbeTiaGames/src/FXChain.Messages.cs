public partial class FXChain
{
    public static class Messages
    {
        /// <summary>
        /// Retracts the nodes of the chain to its root.
        /// </summary>
        public struct Die
        {
        }

        /// <summary>
        /// Grows the nodes of the chain out again.
        /// </summary>
        public struct Respawn
        {
        }
    }
}
