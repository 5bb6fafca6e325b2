/*
 * Drives loot from generation to the hero. Loot tables roll pickups that are spawned at the hero
 * and collected. Droppers and chests hand out rewards and mark beats and reward sources as found.
 * The meta loot table is migrated from an old save format and generated for a new game. Tests
 * build their assets in code, run the engine loop until pickups or interactions settle, and read
 * the results from the inventory and the save data.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using MelbeTiaGames.Host;
using MelbeTiaGames.Tools;
using MelbeTiaGames.Tools.SaveGame;
using UnityEngine;
using Xunit;

namespace MelbeTiaGames.Tests.Economy
{
    public class LootTests : EconomyTest
    {
        [Fact]
        public void LootPickupsThatLandGoToTheHero()
        {
            this.Start();
            var cog = PickupOf<RewardPickupInfo>("CogPickup").Set("reward", this.Cog);
            var key = PickupOf<RewardPickupInfo>("KeyPickup").Set("reward", this.Key);
            var energy = PickupOf<EnergyPickupInfo>("EnergyPickup").Set("value", 1);
            // One collection of weight 1: exactly 23 Scrap, exactly 2 energy pickups, a Cog that
            // always drops and a Key that never does.
            var loot = Objects.Asset<LootInfo>("EnemyLoot").SetItems(
                "loots",
                Serialized.New(typeof(LootInfo), "loots", "weight", 1, "scrapAmount", new IntBounds(23, 23), "energyPickup", energy, "energyAmount", new IntBounds(2, 2), "pieces", new List<LootInfo.LootCollection.PickupWithPercentChance>
                {
                    new LootInfo.LootCollection.PickupWithPercentChance { PercentChanceToDrop = 100, Pickup = cog },
                    new LootInfo.LootCollection.PickupWithPercentChance { PercentChanceToDrop = 0, Pickup = key },
                }));
            Energy heroEnergy = this.Hero.GetComponent<EnergyUser>().Energy;
            // Energy is spent first so the energy pickups have something to restore.
            heroEnergy.ConsumeEnergy(3);

            List<PickupInfo> drops = loot.GetRandomLootCollection().RandomizePickups();
            foreach (PickupInfo drop in drops)
            {
                // Each drop is spawned on the hero and made interactable, so it is picked up
                // without further input.
                Pickup.SpawnAtPosition(drop, this.Hero.Root.TopDownPosition).SetInteractable(true);
            }

            RunUntil(() => Object.FindObjectsOfType<Pickup>().Length == 0, 100);
            // 23 Scrap comes as 5 pickups, as the dropper test below also shows, plus 2 energy
            // pickups and the Cog: 8 in all.
            Assert.Equal(8, drops.Count);
            Assert.Equal(23, this.Inventory.GetAmountOfCurrency(this.Scrap));
            Assert.Equal(new[] { this.Cog }, this.Inventory.Parts);
            Assert.False(this.Inventory.HasDungeonKey(this.Key));
            // The two energy pickups of 1 each give back 2 of the 3 spent, so energy ends at 9,
            // one below where it started.
            Assert.Equal(9, heroEnergy.CurrentEnergy);
            // A loot asset with no collections gives null rather than an empty roll.
            Assert.Null(Objects.Asset<LootInfo>("NoLoot").GetRandomLootCollection());
            Assert.Empty(EngineLoop.Exceptions);
        }

        [Fact]
        public void ScrapDroppedByALootDropperReachesTheHero()
        {
            this.Start();
            var dropper = new GameObject("Grunt", typeof(Node)).AddComponent<LootDropper>();
            // Only Scrap, with no energy and no pieces, so every pickup counted below is Scrap.
            dropper.Loot = Objects.Asset<LootInfo>("GruntLoot").SetItems("loots", Serialized.New(typeof(LootInfo), "loots", "weight", 1, "scrapAmount", new IntBounds(23, 23), "energyAmount", new IntBounds(0, 0), "pieces", new List<LootInfo.LootCollection.PickupWithPercentChance>()));

            dropper.DropLoot(dropper.GetComponent<Node>());
            // One frame lets the dropped pickups appear; the 23 Scrap shows up as 5 of them.
            EngineLoop.RunFrame();
            Assert.Equal(5, Object.FindObjectsOfType<Pickup>().Length);
            RunUntil(() => Object.FindObjectsOfType<Pickup>().Length == 0, 300);
            Assert.Equal(23, this.Inventory.GetAmountOfCurrency(this.Scrap));
            Assert.Empty(EngineLoop.Exceptions);
        }

        [Fact]
        public void DropWithoutLootStillFindsItsBeatAndTellsListeners()
        {
            this.Start();
            // No Loot is set on this dropper, only a beat ID.
            var dropper = new GameObject("Shaker", typeof(Node)).AddComponent<LootDropper>();
            dropper.BeatID = 2;
            LootDropper dropped = null;
            dropper.LootDropped += d => dropped = d;

            // The drop still raises LootDropped with the dropper itself and marks beat 2 found,
            // making it the only beat found in the save.
            dropper.DropLoot(dropper.GetComponent<Node>());
            Assert.Same(dropper, dropped);
            Assert.True(this.Save.MetaLootTable.BeatsTable.GetBeatFoundByBeatID(2));
            Assert.Equal(1, this.Save.GetTotalNumBeatsFound());
            Assert.Empty(EngineLoop.Exceptions);
        }

        [Fact]
        public void ChestGivesTheRewardOfItsSourceOnceAndRecordsIt()
        {
            // The source is registered with the HealthPatch before Start, so the chest's source
            // resolves to that patch.
            this.AddRewardSource(this.ChestSource, this.HealthPatch);
            this.Start();
            // Three chests: one with a reward source, one with the same instance reward but
            // spoofing it, and one with nothing set.
            TreasureChest chest = Chest(dropper => dropper.Set("rewardSourceID", this.ChestSource).Set("instanceReward", this.Cog));
            TreasureChest skull = Chest(dropper => dropper.Set("instanceReward", this.Cog));
            skull.SpoofReward = true;
            TreasureChest empty = Chest(dropper => { });

            foreach (TreasureChest opened in new[] { chest, skull, empty })
            {
                // The hero opens each chest in turn. The wait lets the opening, the interactable
                // and any hero emote finish before the next chest, and an opened chest is no
                // longer usable.
                this.Hero.GetComponent<InteractableUser>().StartUsingInteractableWhenAble(opened.GetComponent<Interactable>());
                RunUntil(() => opened.IsOpen && opened.GetComponent<Interactable>().IsAvailable && !this.Hero.WantsToHero.PlayEmote && !this.Hero.IsEmoting);
                Assert.False(opened.GetComponent<Interactable>().IsUsable());
            }

            // Only the sourced chest gave anything, and it gave its source's HealthPatch rather
            // than its instance Cog. The spoofing chest gave no Cog.
            Assert.Equal(new[] { this.HealthPatch }, this.Inventory.Patches);
            Assert.Empty(this.Inventory.Parts);
            // Opening the sourced chest records its source as acquired and the patch as seen.
            Assert.True(this.Save.GetGlobalRewardAcquired(this.ChestSource));
            Assert.True(this.Save.HasSeenReward(this.HealthPatch));
            // Calling GiveRewardToInventoryUser directly skips opening and gives whatever Reward
            // is set at that moment.
            chest.Reward = this.Cog;
            chest.GiveRewardToInventoryUser(this.HeroInventoryUser);
            Assert.Equal(new[] { this.Cog }, this.Inventory.Parts);
            Assert.Empty(EngineLoop.Exceptions);
        }

        [Fact]
        public void OldMetaLootTableMovesAcquiredRewardsToTheirNewSourcesOnLoad()
        {
            Patch oldReward = Objects.Asset<Patch>("OldSandunwurmPatch");
            Patch newReward = Objects.Asset<Patch>("SandunwurmPatch");
            this.Patches.AddRange(new[] { oldReward, newReward });
            // newReward is bound to this source; oldReward is the patch the old table holds at
            // mine 0.
            RewardSourceID sandunwurm = this.AddRewardSource(Objects.Asset<RewardSourceID>("Sandunwurm").Set("saveableGUID", new SaveableGUID("cf4bebe3-fb38-4516-84ad-bd129d25803d")), newReward);
            this.Start();
            this.Inventory.AddReward(oldReward);
            this.Inventory.AddReward(this.HealthPatch);
            this.Save.SaveInventory(this.Inventory);
            // Beat 2 is cleared before saving, so finding it set after load comes from loading the
            // edited slot.
            this.Save.MetaLootTable.BeatsTable.SetBeatFoundByID(2, false);
            SaveGameManager.Instance.SaveCurrentGame();
            SaveGameManager.Instance.UnloadGame(0);
            // The written slot is rewritten as a version 1 meta loot table with two old entries:
            // mine 0 holding the acquired oldReward, and mine 2 holding an unacquired WidePatch.
            EditSlotFile(json =>
            {
                json["savedMetaLootTable"]["Version"] = 1;
                json["savedMetaLootTable"]["SerializedEntries"] = new JsonArray(
                    Entry(0, oldReward, true),
                    Entry(2, this.WidePatch, false));
            });

            SaveGameData loaded = this.Save;
            // On load the oldReward in the inventory gives way to newReward after the HealthPatch.
            // The new source is marked acquired, and mine 0 no longer has a source.
            Assert.Equal(new[] { this.HealthPatch, newReward }, loaded.GetSavedInventory().Patches);
            Assert.True(loaded.GetGlobalRewardAcquired(sandunwurm));
            Assert.Null(loaded.MetaLootTable.GetRewardSourceIDForEntry(Mine(0)));
            Assert.True(loaded.MetaLootTable.BeatsTable.GetBeatFoundByBeatID(2));
            Assert.False(loaded.MetaLootTable.BeatsTable.GetBeatFoundByBeatID(3));
        }

        [Fact]
        public void NewGameTableGivesEachFurnaceItsRewardWhenTheCountsMatch()
        {
            this.Start();
            // One source per furnace layout, named by its index.
            int furnaces = this.Save.FurnaceLayouts.GetNumLayouts();
            List<RewardSourceID> sources = Enumerable.Range(0, furnaces).Select(i => Objects.Asset<RewardSourceID>("Furnace" + i)).ToList();
            MetaLootTable.MetaLootTableEntryID furnace3 = Mine(3);

            // With equal counts, source i goes to mine variant i, so furnace 3 gets sources[3]
            // with Cog as fallback loot. With no rooms, the first unfound beat for the first
            // playable biome is 1.
            MetaLootTable table = MetaLootTable.Generate(new List<RoomInfo>(), this.Save.FurnaceLayouts, sources, this.Cog);
            Assert.Same(sources[3], table.GetRewardSourceIDForEntry(furnace3));
            Assert.Same(this.Cog, table.GetFallbackLootForEntry(furnace3));
            Assert.Equal(1, table.BeatsTable.GetUnfoundBeatIDForBiome(BiomeIDUtilities.PlayableBiomes[0]));

            // One source fewer breaks the match, and mine 3 then has no source.
            table = MetaLootTable.Generate(new List<RoomInfo>(), this.Save.FurnaceLayouts, sources.Skip(1).ToList(), this.Cog);
            Assert.Null(table.GetRewardSourceIDForEntry(furnace3));
        }

        private static MetaLootTable.MetaLootTableEntryID Mine(int variant)
        {
            // Entry ID of a mine event with no room; the old entries written above use the same
            // variants and an empty room name.
            return new MetaLootTable.MetaLootTableEntryID { MetaEventType = MetaLootTable.MetaLootTableEntryID.MetaEvent.Mine, EventVariantID = variant, RoomGUID = string.Empty };
        }

        /// <summary>
        /// An entry of an old meta loot table, for the mine of <paramref name="variant"/>.
        /// </summary>
        private static JsonObject Entry(int variant, Reward reward, bool acquired)
        {
            return new JsonObject
            {
                ["ID"] = new JsonObject { ["metaEventType"] = 1, ["eventVariantID"] = variant, ["roomName"] = string.Empty },
                ["RewardGUID"] = new JsonObject { ["value"] = reward.SaveableGUID.ToString() },
                ["HasAcquiredReward"] = acquired,
            };
        }

        private static TreasureChest Chest(System.Action<LootDropper> loot)
        {
            // The prefab holds a Node, an Item child with a sprite that the chest uses as its item
            // node, the LootDropper set up by the caller, and the chest interactable.
            GameObject chest = Object.Instantiate(Objects.Prefab("Chest", go =>
            {
                go.AddComponent<Node>();
                GameObject item = Objects.Child(go, "Item", typeof(Node));
                Objects.Add<SpriteRenderer>(item, "Sprite");
                go.AddComponent<TreasureChest>().Set("itemNode", item.GetComponent<Node>());
                loot(go.AddComponent<LootDropper>());
                go.AddComponent<TreasureChestInteractable>();
            }));
            // One frame lets the new chest's components start before the test uses it.
            EngineLoop.RunFrame();
            return chest.GetComponent<TreasureChest>();
        }
    }
}
