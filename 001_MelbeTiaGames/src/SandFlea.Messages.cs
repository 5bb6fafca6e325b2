public partial class SandFlea
{
    public static partial class Messages
    {
        /// <summary>
        /// Makes the sand flea let go of the one it is attached to.
        /// </summary>
        public struct DetachFromVictim
        {
        }
    }
}
