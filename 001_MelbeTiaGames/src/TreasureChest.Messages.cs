public partial class TreasureChest
{
    public static partial class Messages
    {
        /// <summary>
        /// Sent from the opening animation to drop the loot of the chest.
        /// </summary>
        public struct DropLoot
        {
        }
    }
}
