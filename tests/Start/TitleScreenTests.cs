/*
 * Covers the title's save-slot flow: opening the slot menu from the press-button prompt, starting
 * a new game in an empty slot, deleting a save after a confirmation, continuing a save, and the
 * confirm panel's buttons. Saves are written to disk through the save manager ahead of time, then
 * unloaded, so the title reads them like any other save. Input comes from button states set
 * directly on Rewired, or from clicks sent straight to buttons.
 */
using System.IO;
using MelbeTiaGames.Host;
using MelbeTiaGames.Sparklite.UI;
using MelbeTiaGames.Tools.SaveGame;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace MelbeTiaGames.Tests.Start
{
    public class TitleScreenTests : StartTest
    {
        private const int Cancel = 12;

        [Fact]
        public void NewGameOnAnEmptySlotCreatesItsSaveAndLoadsTutorialGyro()
        {
            OpenTitle();
            // Slot 1 gets a finished-tutorial save while slot 0 stays empty, which the slot views
            // below must show.
            SaveGameInSlot(1, "hasCompletedTutorial");
            // No primary player exists until the slot menu opens; opening the menu creates one
            // with mouse and keyboard bound.
            Assert.Null(Player.Primary);
            SaveGameSelectMenu menu = OpenSaveSlots();
            Assert.True(Player.Primary.HasMouseAndKeyboardBound);
            SaveSlotView[] slots = menu.GetComponentsInChildren<SaveSlotView>();
            Assert.Equal(StartScenes.SaveSlotCount, slots.Length);
            Assert.True(slots[0].Get<GameObject>("emptySlotView").activeSelf);
            Assert.False(slots[0].Get<Button>("deleteButton").gameObject.activeSelf);
            Assert.True(slots[1].Get<GameObject>("savedGameView").activeSelf);
            Assert.True(slots[1].Get<Button>("deleteButton").gameObject.activeSelf);

            // Cancel closes the menu and brings the prompt back; submit opens it again.
            Press(Cancel);
            RunUntil(() => !menu.IsShown);
            Assert.True(menu.transform.parent.Find("PressButtonPrompt").gameObject.activeSelf);
            Press(RewiredConsts.Action.UI_Submit);
            RunUntil(() => menu.IsShown);

            // A second click, on a saved slot, comes too late to change the pick.
            Click(slots[0]);
            // Only the first click counts, so the new game goes into slot 0 and writes
            // SaveGame0.json.
            Click(slots[1]);
            RunUntil(() => IsLoaded("TutorialGyro"));
            Assert.True(File.Exists(Path.Combine(Application.persistentDataPath, "SaveGame0.json")));
            Assert.False(IsLoaded("Title"));
            Assert.False(IsLoaded("Town"));
            Assert.Empty(EngineLoop.Exceptions);
        }

        /// <summary>
        /// A saved slot's delete button asks through the system message, No picked first; Yes deletes the save's
        /// file and shows the slot empty.
        /// </summary>
        [Fact]
        public void DeleteButtonAsksThenDeletesTheSave()
        {
            OpenTitle();
            SaveGameInSlot(1);
            SaveSlotView slot = OpenSaveSlots().GetComponentsInChildren<SaveSlotView>()[1];
            Click(slot.Get<Button>("deleteButton"));
            SystemMessageDialog prompt = null;
            RunUntil(() => (prompt = Object.FindObjectOfType<SystemMessageDialog>()) != null && prompt.IsShown);
            Assert.Equal("ButtonB", EventSystem.current.currentSelectedGameObject.name);
            Assert.True(File.Exists(Path.Combine(Application.persistentDataPath, "SaveGame1.json")));

            // ButtonA answers yes; the loop below waits for the dialog object to be destroyed.
            Click(prompt.transform.Find("ButtonA"));
            RunUntil(() => prompt == null);
            Assert.False(File.Exists(Path.Combine(Application.persistentDataPath, "SaveGame1.json")));
            Assert.True(slot.Get<GameObject>("emptySlotView").activeSelf);
            Assert.Empty(EngineLoop.Exceptions);
        }

        /// <summary>
        /// Each case pairs a set of tutorial keys with the scene expected first:
        /// hasCompletedTutorial leads to Town, hasLeftVaultInTutorial alone leads to Tutorial, and
        /// no keys lead to TutorialGyro.
        /// </summary>
        [Theory]
        [InlineData("Town", "hasCompletedTutorial", "hasEnteredDigsiteInTutorial")]
        [InlineData("DigsiteFoothills", "hasEnteredDigsiteInTutorial", "hasCrashLandedInTutorial")]
        [InlineData("Tutorial", "hasLeftVaultInTutorial")]
        [InlineData("TutorialGyro")]
        public void ContinuingASaveStartsAfterItsFurthestTutorialStep(string firstScene, params string[] tutorialSteps)
        {
            OpenTitle();
            SaveGameInSlot(2, tutorialSteps);
            Click(OpenSaveSlots().GetComponentsInChildren<SaveSlotView>()[2]);
            RunUntil(() => IsLoaded(firstScene));
            // NumRuns of 7 comes from SaveGameInSlot, which proves that slot 2's save was loaded;
            // no slot 0 file is written along the way.
            Assert.Equal(7, ApplicationManager.Instance.CurrentSaveGameData.NumRuns);
            Assert.False(File.Exists(Path.Combine(Application.persistentDataPath, "SaveGame0.json")));
            Assert.Empty(EngineLoop.Exceptions);
        }

        [Fact]
        public void ConfirmSaveSlotStartsTheFirstLevelOnceOrGoesBackToThePreviousPanel()
        {
            OpenTitle();
            ConfirmSaveSlotMenu previous = ConfirmPanel();
            ConfirmSaveSlotMenu confirm = ConfirmPanel();
            // confirm is shown with previous as the panel it goes back to, and previous is hidden,
            // as when one panel replaces another.
            confirm.Show(previous);
            previous.Hide();
            Click(confirm.Get<Button>("backButton"));
            Assert.False(confirm.gameObject.activeSelf);
            Assert.True(previous.gameObject.activeSelf);

            // The start button turns both off, so a second press does nothing.
            Click(previous.Get<Button>("startGameButton"));
            Assert.False(previous.Get<Button>("backButton").interactable);
            Click(previous.Get<Button>("startGameButton"));
            // The back button is no longer interactable, so previous stays active and the level
            // still loads.
            Click(previous.Get<Button>("backButton"));
            Assert.True(previous.gameObject.activeSelf);
            RunUntil(() => IsLoaded("TutorialGyro"));
            Assert.Empty(EngineLoop.Exceptions);
        }

        /// <summary>
        /// Builds a prefab whose back and start fields are wired to its own Back and StartGame
        /// buttons, then instantiates it, so each call gives a separate panel.
        /// </summary>
        private static ConfirmSaveSlotMenu ConfirmPanel()
        {
            GameObject prefab = Objects.Prefab(
                "ConfirmSaveSlotMenu",
                panel => panel.AddComponent<ConfirmSaveSlotMenu>()
                    .Set("backButton", Objects.Add<Button>(panel, "Back"))
                    .Set("startGameButton", Objects.Add<Button>(panel, "StartGame")));
            return Object.Instantiate(prefab).GetComponent<ConfirmSaveSlotMenu>();
        }

        /// <summary>
        /// Sets NumRuns to 7 and sets each named tutorial key, found by name in the key library. It
        /// saves through the current-game index, then unloads the slot, so only the file remains.
        /// </summary>
        private static void SaveGameInSlot(int slot, params string[] tutorialSteps)
        {
            SaveGameManager saves = SaveGameManager.Instance;
            SaveGameData save = saves.CreateNewSaveFile(slot);
            save.NumRuns = 7;
            foreach (string step in tutorialSteps)
            {
                save.TutorialProgress.SetBool(SaveGameKeyLibrary.Instance.Get<SaveGameKey>(step), true);
            }

            saves.SetCurrentGameIndex(slot);
            saves.SaveCurrentGame();
            saves.UnloadGame(slot);
        }

        private static SaveGameSelectMenu OpenSaveSlots()
        {
            // Holding keyboard button 0 answers the press-button prompt; the button is never
            // released here.
            Rewired.ReInput.controllers.Keyboard.SetButton(0, true);
            SaveGameSelectMenu menu = Object.FindObjectOfType<TitleScreenDialog>().GetComponentInChildren<SaveGameSelectMenu>();
            RunUntil(() => menu.IsShown);
            return menu;
        }

        /// <summary>
        /// Holds the action on player 0 for exactly one frame, then releases it, so the menu sees a
        /// single press.
        /// </summary>
        private static void Press(int action)
        {
            Rewired.ReInput.players.GetPlayer(0).SetButton(action, true);
            EngineLoop.RunFrame();
            Rewired.ReInput.players.GetPlayer(0).SetButton(action, false);
        }
    }
}
