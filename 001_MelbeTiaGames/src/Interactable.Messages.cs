public partial class Interactable
{
    public static partial class Messages
    {
        /// <summary>
        /// Sent when the door used by the interactable has opened.
        /// </summary>
        public struct DoorOpened
        {
        }
    }
}
