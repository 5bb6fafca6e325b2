public partial class Character
{
    public static partial class Notify
    {
        /// <summary>
        /// Sent to the brain when its character enters a state it did not choose, such as being hit.
        /// </summary>
        public struct EnteredInvoluntaryState
        {
        }
    }
}
