public partial class Item
{
    public static class Messages
    {
        /// <summary>
        /// Equips the item.
        /// </summary>
        public struct Equip
        {
        }

        /// <summary>
        /// Unequips the item.
        /// </summary>
        public struct Unequip
        {
        }

        /// <summary>
        /// Starts warming up the item.
        /// </summary>
        public struct WarmUp
        {
        }

        /// <summary>
        /// Sent just before BeginExecution.
        /// </summary>
        public struct PreBeginExecution
        {
        }

        /// <summary>
        /// Begins executing the item.
        /// </summary>
        public struct BeginExecution
        {
        }

        /// <summary>
        /// Ends executing the item.
        /// </summary>
        public struct EndExecution
        {
        }

        /// <summary>
        /// Readies the item to execute again.
        /// </summary>
        public struct Retrigger
        {
        }

        /// <summary>
        /// Cancels the use of the item on behalf of its user.
        /// </summary>
        public struct CancelUseFromUser
        {
        }

        /// <summary>
        /// Cancels the use of the item on behalf of the item itself.
        /// </summary>
        public struct CancelUseFromItem
        {
        }
    }
}
