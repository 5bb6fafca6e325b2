/*
 * Tests that save data survives the disk, using the save, inventory and item assets from the
 * EconomyTest base, each test calling Start before touching the save. The first test fills a save
 * through SaveGameManager, writes and unloads two slots, then reads them back from their files.
 * The second saves a slot, edits its JSON with EditSlotFile into an older-version shape, and
 * checks how loading upgrades it. The last two check dialogue decision nodes and a BoolBasedEvent
 * that read values kept in the save.
 */
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using MelbeTiaGames.Host;
using MelbeTiaGames.Tools.SaveGame;
using UnityEngine;
using UnityEngine.Events;
using Xunit;

namespace MelbeTiaGames.Tests.Economy
{
    public class SaveGameTests : EconomyTest
    {
        /// <summary>
        /// The keys are assets made by name, so SetBool or SetInt and the matching getter only meet
        /// when given the same instance.
        /// </summary>
        private readonly SaveGameKey tutorialDone = Objects.Asset<SaveGameKey>("HasCompletedTutorial");
        private readonly SaveGameKey metCaptain = Objects.Asset<SaveGameKey>("MetCaptain");
        private readonly SaveGameKey timesTalked = Objects.Asset<SaveGameKey>("TimesTalked");
        private readonly RacerQuest racerQuest = Objects.Asset<RacerQuest>("RacerQuest");

        [Fact]
        public void SaveMadeThroughManagerReadsBackWithItsData()
        {
            // The quest is added before Start, which lets the reloaded save list it among
            // ActiveQuests.
            this.Quests.Add(this.racerQuest);
            this.Start();
            SaveGameData save = this.Save;
            this.Inventory.AddCurrencyAmount(new CurrencyAmount(this.Scrap, 30));
            this.Inventory.AddReward(this.HealthPatch);
            save.SaveInventory(this.Inventory);
            save.TutorialProgress.SetBool(this.tutorialDone, true);
            save.GenericProgression.SetBool(this.metCaptain, true);
            save.GenericProgression.SetInt(this.timesTalked, 2);
            // A second SetInt on the same key replaces the first, so the reload below expects 3,
            // not 2 or 5.
            save.GenericProgression.SetInt(this.timesTalked, 3);
            save.TownUpgradeLevels[TownUpgrade.ID.MedicalBay] = 2;
            save.SetQuestProgress(this.racerQuest, QuestInstance.QuestStatus.InProgress);
            save.SetRewardSeen(this.Bomb, true);
            save.SetGlobalRewardAcquired(this.ChestSource, true);
            save.SetWorkbenchRewardAt(this.Gun, 2);
            save.SetBossDefeatedForBiome(BiomeID.Forest);
            // Slot 0 is written before the index changes; slot 1 is then created with NumRuns 7,
            // made current and written too.
            SaveGameManager.Instance.SaveCurrentGame();
            SaveGameManager.Instance.CreateNewSaveFile(1).NumRuns = 7;
            SaveGameManager.Instance.SetCurrentGameIndex(1);
            SaveGameManager.Instance.SaveCurrentGame();
            // Both slots are unloaded so the reads below must load the files again, which NotSame
            // then confirms.
            SaveGameManager.Instance.UnloadGame(0);
            SaveGameManager.Instance.UnloadGame(1);

            SaveGameManager.Instance.SetCurrentGameIndex(0);
            SaveGameData loaded = this.Save;
            Assert.NotSame(save, loaded);
            Assert.Equal(30, loaded.GetSavedInventory().GetAmountOfCurrency(this.Scrap));
            Assert.Equal(new[] { this.HealthPatch }, loaded.GetSavedInventory().Patches);
            Assert.True(loaded.TutorialProgress.GetBool(this.tutorialDone));
            Assert.True(loaded.GenericProgression.GetBool(this.metCaptain));
            Assert.Equal(3, loaded.GenericProgression.GetInt(this.timesTalked));
            Assert.True(loaded.IsTownUpgradeUnlocked(TownUpgrade.ID.MedicalBay));
            Assert.Equal(QuestInstance.QuestStatus.InProgress, loaded.GetQuestProgress(this.racerQuest));
            Assert.Equal(new Quest[] { this.racerQuest }, loaded.ActiveQuests);
            Assert.True(loaded.HasSeenReward(this.Bomb));
            Assert.True(loaded.GetGlobalRewardAcquired(this.ChestSource));
            // Only workbench position 2 was set, so position 1 reads back as null.
            Assert.Null(loaded.GetWorkbenchRewardAt(1));
            Assert.Equal(this.Gun, loaded.GetWorkbenchRewardAt(2));
            Assert.True(loaded.IsBossDefeatedForBiome(BiomeID.Forest));
            // These three values are never set here, so they check what a new save starts with:
            // patch tier 3 at index 0, 1 at index 3, and 4 seals.
            Assert.Equal(3, loaded.GetMaxUnlockedPatchTier(0));
            Assert.Equal(1, loaded.GetMaxUnlockedPatchTier(3));
            Assert.Equal(4, loaded.GenericProgression.GetInt(SaveGameKey.Create("NumSealsRemaining_DoNotRename")));
            Assert.Equal(7, SaveGameManager.Instance.GetSaveGameDataAtIndex(1).NumRuns);
            Assert.Equal(0, loaded.NumRuns);
            // Index 2 was never created, so the manager has no data for it.
            Assert.Null(SaveGameManager.Instance.GetSaveGameDataAtIndex(2));

            // Deleting, then unloading, makes the later read go to disk, so the null shows the
            // file is gone.
            SaveGameManager.Instance.DeleteSaveFile(1);
            SaveGameManager.Instance.UnloadGame(1);
            Assert.Null(SaveGameManager.Instance.GetSaveGameDataAtIndex(1));
            Assert.Empty(EngineLoop.Exceptions);
        }

        [Fact]
        public void OldVersionSaveIsUpgradedOnLoad()
        {
            // Fixed GUIDs give the assets stable identities that the saved and edited JSON refer
            // to; the old quest patch is set apart from its replacement.
            Patch oldQuestPatch = Objects.Asset<Patch>("OldFlameBurstPatch").Set("saveableGUID", new SaveableGUID("2dda1dc4-87f9-4f2b-996d-4cac313cbfb1"));
            Patch subQuestPatch = Objects.Asset<Patch>("FlameBurstPatch").Set("saveableGUID", new SaveableGUID("56ba6663-e5a3-44cc-ba2e-4dcfcf54c6b1"));
            Quest flameBurst = Objects.Asset<RacerQuest>("FlameBurstQuest").Set("saveableGUID", new SaveableGUID("cae2ad00-8243-4912-a03a-6ed7a8efde49"));
            this.Quests.Add(flameBurst);
            this.Start();
            // The item library has to know all three patches for their GUIDs to resolve when the
            // inventory loads.
            ItemLibrary.Instance.Set("patches", new[] { this.HealthPatch, oldQuestPatch, subQuestPatch });
            this.Inventory.AddReward(this.HealthPatch);
            this.Inventory.AddReward(oldQuestPatch);
            this.Inventory.AddReward(this.Bomb);
            this.Save.SaveInventory(this.Inventory);
            this.Save.SetQuestProgress(flameBurst, QuestInstance.QuestStatus.Completed);
            // Set to true so the false read after the upgrade shows loading resets it.
            this.Save.ShouldSkipNextWorldGen = true;
            SaveGameManager.Instance.SaveCurrentGame();
            SaveGameManager.Instance.UnloadGame(0);

            EditSlotFile(json =>
            {
                // Marking the file version 1 and writing fields in their older shape makes loading
                // run the upgrade.
                json["version"] = 1;
                json["nextPatchToPutInShop"] = new JsonArray(2, 2, 2);
                json["maxUnlockedPatchTier"] = new JsonArray(5, 5, 5);
                json["savedHealthPoints"] = new JsonObject { ["current"] = 5, ["max"] = 10 };
                // The board holds 25 entries: the health patch, then 24 empty patches.
                var board = new JsonArray(Guid(this.HealthPatch));
                for (int i = 1; i < 25; i++)
                {
                    board.Add(Guid(this.EmptyPatch));
                }

                json["patchboardSaveData"]["EquippedPatches"] = board;
            });

            SaveGameData upgraded = SaveGameManager.Instance.GetSaveGameDataAtIndex(0);
            // Three tiers of 5 come back as 1, 1, 1, and a fourth index reads 0; the shop queue
            // keeps its three 2s with a 0 added.
            Assert.Equal(new[] { 1, 1, 1, 0 }, Enumerable.Range(0, 4).Select(upgraded.GetMaxUnlockedPatchTier));
            Assert.Equal(new[] { 2, 2, 2, 0 }, Enumerable.Range(0, 4).Select(upgraded.GetNextPatchToPutInShop));
            Assert.Empty(upgraded.SavedPatchBoardData.EquippedPatches);
            // Saved health of 5 out of 10 comes back as 6 out of 10.
            Assert.Equal(6, upgraded.SavedHealthPoints.Current);
            Assert.Equal(10, upgraded.SavedHealthPoints.Max);
            Assert.False(upgraded.ShouldSkipNextWorldGen);
            Inventory inventory = upgraded.GetSavedInventory();
            Assert.Empty(inventory.Widgets);
            // With its quest completed, the old quest patch is swapped for the newer patch, while
            // the bomb leaves no widget.
            Assert.Equal(new[] { this.HealthPatch, subQuestPatch }, inventory.Patches);

            SaveGameManager.Instance.SaveCurrentGame();
            // Saving again writes the file at version 3.
            Assert.Equal(3, (int)JsonNode.Parse(File.ReadAllText(SlotFile))["version"]);
        }

        [Fact]
        public void SaveGameDecisionNodesBranchOnTheSavedKeys()
        {
            this.Start();
            DialogueNode yes = Objects.Asset<CompleteQuestNode>("Yes");
            DialogueNode no = Objects.Asset<CompleteQuestNode>("No");
            var metCaptainNode = Objects.Asset<SaveGameDecisionNode>("MetCaptain?").Set("saveGameKey", this.metCaptain).Set("trueNode", yes).Set("falseNode", no);
            // This node reads the key from TempNPCTalkProgression, the store filled at the line
            // that sets it there, not GenericProgression.
            var talkedToday = Objects.Asset<TempBoolDecisionNode>("TalkedToday?").Set("saveGameKey", this.metCaptain).Set("trueNode", yes).Set("falseNode", no);
            var talkedTwice = Objects.Asset<SaveGameIntDecisionNode>("TalkedTwice?").Set("saveGameKey", this.timesTalked).Set("comparisonValue", 2).Set("trueNode", yes).Set("falseNode", no);

            // On a fresh save the bool is false, so the false branch is taken.
            Assert.Same(no, metCaptainNode.GetNextNodeForResponse(null));
            // With the int unset, operation 1 against 2 takes the true branch, yet once the int is
            // 2 the loop expects false for it.
            Assert.Same(yes, talkedTwice.Set("operation", 1).GetNextNodeForResponse(null));
            this.Save.GenericProgression.SetBool(this.metCaptain, true);
            this.Save.TempNPCTalkProgression.SetBool(this.metCaptain, true);
            this.Save.GenericProgression.SetInt(this.timesTalked, 2);
            Assert.Same(yes, metCaptainNode.GetNextNodeForResponse(null));
            Assert.Same(yes, talkedToday.GetNextNodeForResponse(null));

            // With the saved value 2 and a comparison value of 2, operations 0, 2 and 4 branch
            // true and operations 1 and 3 branch false.
            int[] expected = { 1, 0, 1, 0, 1 };
            for (int operation = 0; operation < expected.Length; operation++)
            {
                Assert.Same(expected[operation] == 1 ? yes : no, talkedTwice.Set("operation", operation).GetNextNodeForResponse(null));
            }

            // Reset on death clears the temporary talk flag while GenericProgression keeps
            // metCaptain, as the next two asserts show.
            this.Save.ResetForPlayerDeath();
            Assert.Same(no, talkedToday.GetNextNodeForResponse(null));
            Assert.Same(yes, metCaptainNode.GetNextNodeForResponse(null));
        }

        /// <summary>
        /// A save-bool event fires once started when the save's bool equals the value it waits for: one waiting
        /// for the captain not met yet fires on a fresh save.
        /// </summary>
        [Fact]
        public void BoolBasedEventFiresWhenTheSaveBoolMatches()
        {
            this.Start();
            int fired = 0;
            var notMetYet = new UnityEvent();
            notMetYet.AddListener(() => fired++);
            new GameObject("NotMetYet").AddComponent<BoolBasedEvent>().Set("saveGameBoolToCheck", this.metCaptain).Set("eventToInvoke", notMetYet);
            // A single frame is enough for the event, added to a fresh save, to fire.
            EngineLoop.RunFrame();
            Assert.Equal(1, fired);
        }

        /// <summary>
        /// Builds a saveable GUID as the slot file stores it, an object whose "value" is the GUID
        /// string; used for the board entries.
        /// </summary>
        private static JsonObject Guid(Reward reward)
        {
            return new JsonObject { ["value"] = reward.SaveableGUID.ToString() };
        }
    }
}
