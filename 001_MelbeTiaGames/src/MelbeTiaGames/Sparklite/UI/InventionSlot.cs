namespace MelbeTiaGames.Sparklite.UI
{
    using MelbeTiaGames.Tools;
    using UnityEngine;
    using UnityEngine.UI;

    /// <summary>
    /// Inventory Slot for inventions (Widgets, Robots, etc.).
    /// </summary>
    public class InventionSlot : RewardSlot
    {
        /// <summary>
        /// Empty slots fall back to the base sprite. A non-empty reward that is neither a Schematic
        /// nor an InventionData would make the cast below null and throw.
        /// </summary>
        protected override Sprite GetRewardSprite()
        {
            if (this.IsEmpty)
            {
                return base.GetRewardSprite();
            }

            // InventionSchematics are non-reward Schematics that inherit from InventionData
            // But they need to show the Schematic Sprite instead of the InventionSprite
            if (this.Reward is Schematic)
            {
                return (this.Reward as Schematic).InventionSprite;
            }
            else
            {
                return (this.Reward as InventionData).InventionSprite;
            }
        }

        protected override void RefreshView()
        {
            // The slot component is turned off while the slot is empty, before the base refresh
            // redraws it.
            this.SlotComponent.enabled = !this.IsEmpty;
            base.RefreshView();
        }
    }
}
