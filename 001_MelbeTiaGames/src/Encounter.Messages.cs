public partial class Encounter
{
    public static class Messages
    {
        /// <summary>
        /// Begins the encounter.
        /// </summary>
        public struct Begin
        {
        }

        /// <summary>
        /// Sent when the cinematic of the encounter has completed.
        /// </summary>
        public struct CinematicCompleted
        {
        }
    }
}
