/*
 * Checks that the hero's inventory agrees with the save and the item library. Currencies and
 * rewards are added and spent, copied into the save data, and read back after the game is unloaded
 * and the level reloaded. Each test calls Start first, changes the inventory, then asserts on both
 * the live inventory and the save. The tests also pin down which over-removals clamp and which
 * throw, and that saved entries the library no longer holds are dropped on load.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MelbeTiaGames.Host;
using MelbeTiaGames.Tools.SaveGame;
using UnityEngine;
using Xunit;

namespace MelbeTiaGames.Tests.Economy
{
    public class InventoryTests : EconomyTest
    {
        [Fact]
        public void CurrencyAndItemsAddedAndSpentAreRestoredFromTheSave()
        {
            this.Start();
            // The reward asset is built here to grant 5 Shiny, so more Shiny than is held can be
            // spent further down.
            var fiveShiny = Objects.Asset<CurrencyAmountReward>("FiveShiny").Set("currencyAmount", new CurrencyAmount(this.Shiny, 5));
            this.Inventory.AddCurrencyAmount(new CurrencyAmount(this.Scrap, 30));
            this.Inventory.AddCurrencyAmount(new CurrencyAmount(this.Scrap, 25));
            this.Inventory.AddReward(fiveShiny);
            this.Inventory.AddReward(this.Sparklite);
            this.Inventory.AddReward(this.HealthPatch);
            this.Inventory.AddReward(this.Bomb);
            // Two bombs stack into one widget. Each gives 3 charges, so there are 6, and the
            // single consume below leaves the 5 asserted later.
            this.Inventory.AddReward(this.Bomb);
            this.Inventory.AddReward(this.Key);
            this.Inventory.AddReward(this.Cog);
            this.Inventory.AddReward(this.Gun);

            this.Inventory.RemoveCurrencyAmount(new CurrencyAmount(this.Scrap, 20));
            // Only 5 Shiny are held, so removing 8 clamps to 0 rather than throwing.
            this.Inventory.RemoveCurrencyAmount(new CurrencyAmount(this.Shiny, 8));
            this.Inventory.RemoveDungeonKey(this.Key);
            this.Inventory.ConsumeWidget(this.Inventory.Widgets[0]);
            // The inventory is copied into the save data before the slot is written. UnloadGame
            // and LoadLevel then rebuild the hero from that slot.
            this.Save.SaveInventory(this.Inventory);
            SaveGameManager.Instance.SaveCurrentGame();
            SaveGameManager.Instance.UnloadGame(0);
            this.LoadLevel();

            // 30 + 25 - 20 leaves 35 Scrap held, while the save's running total counts only what
            // was added, 55.
            Assert.Equal(35, this.Inventory.GetAmountOfCurrency(this.Scrap));
            Assert.Equal(0, this.Inventory.GetAmountOfCurrency(this.Shiny));
            Assert.Equal(1, this.Inventory.GetAmountOfCurrency(this.Sparklite));
            Assert.Equal(55, this.Save.GetAmountOfTotalCurrency(this.Scrap));
            Assert.Equal(new[] { this.HealthPatch }, this.Inventory.Patches);
            Assert.Equal(5, this.Inventory.Widgets.Single().NumCharges);
            Assert.False(this.Inventory.HasDungeonKey(this.Key));
            Assert.True(this.Inventory.HasReward(this.Cog));
            Assert.Equal(Invention.Progress.Prototyped, this.Inventory.GetInventionProgress(this.Gun));
            Assert.Empty(EngineLoop.Exceptions);
        }

        [Fact]
        public void InventoryRejectsTakingWhatItDoesNotHold()
        {
            this.Start();
            var removed = new List<int>();
            // Records each removal notification, so the test sees the amount actually taken rather
            // than the amount asked for.
            this.Hero.Inventory.NotificationListeners.AddListener(new Listener(m =>
            {
                if (m is Inventory.Notify.CurrencyRemoved r)
                {
                    removed.Add(r.CurrencyAmount.Amount);
                }
            }));
            this.Inventory.AddCurrencyAmount(new CurrencyAmount(this.Scrap, 5));

            // Asking for 8 with 5 held empties the currency and notifies a removal of 5.
            this.Inventory.RemoveCurrencyAmount(new CurrencyAmount(this.Scrap, 8));
            Assert.Equal(0, this.Inventory.GetAmountOfCurrency(this.Scrap));
            Assert.Equal(new[] { 5 }, removed);
            // Shiny was never added here, so this removal throws, unlike the clamped Scrap one
            // above. Keys, patches and guns the inventory lacks throw too.
            Assert.Throws<InvalidOperationException>(() => this.Inventory.RemoveCurrencyAmount(new CurrencyAmount(this.Shiny, 1)));
            Assert.Throws<KeyNotFoundException>(() => this.Inventory.RemoveDungeonKey(this.Key));
            Assert.Throws<ArgumentException>(() => this.Inventory.RemovePatch(this.HealthPatch));
            Assert.Throws<ArgumentException>(() => this.Inventory.RemoveGun(this.Gun));

            this.Inventory.AddReward(this.Gun);
            // A second copy of the same gun adds no second gun data.
            this.Inventory.AddReward(this.Gun);
            Assert.Single(this.Inventory.GunDatas);

            this.Inventory.AddReward(this.Bomb);
            Widget bomb = this.Inventory.Widgets.Single();
            // The bomb carries 3 charges; the third consume removes the widget, and consuming it
            // again throws.
            for (int i = 0; i < 3; i++)
            {
                this.Inventory.ConsumeWidget(bomb);
            }

            Assert.Empty(this.Inventory.Widgets);
            Assert.Throws<ArgumentException>(() => this.Inventory.ConsumeWidget(bomb));
        }

        [Fact]
        public void SavedItemsTheLibraryNoLongerKnowsAreDroppedOnLoad()
        {
            this.Start();
            this.Inventory.AddReward(this.HealthPatch);
            this.Inventory.AddReward(this.Cog);
            this.Inventory.AddCurrencyAmount(new CurrencyAmount(this.Shiny, 4));
            this.Save.SaveInventory(this.Inventory);
            // After saving, the library is emptied of patches and other rewards and loses Shiny,
            // so none of those saved entries can be resolved on load.
            ItemLibrary.Instance.Set("patches", new Patch[0]).Set("otherRewards", new Reward[0]);
            ItemLibrary.Instance.Currencies.ShinyPiece = null;

            this.LoadLevel();

            Assert.Empty(this.Inventory.Patches);
            Assert.Empty(this.Inventory.Parts);
            Assert.Equal(0, this.Inventory.GetAmountOfCurrency(this.Shiny));
            // Saving again writes no patches, so dropped entries do not return in later saves.
            this.Save.SaveInventory(this.Inventory);
            Assert.Empty(this.Save.Get<Inventory.InventorySaveData>("savedInventory").Patches);
        }
    }
}
