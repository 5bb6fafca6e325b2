public partial class WishingWellInteractable
{
    public static class Notify
    {
        /// <summary>
        /// Sent when the number of parts in the well has changed.
        /// </summary>
        public struct PartCountAltered
        {
        }
    }
}
