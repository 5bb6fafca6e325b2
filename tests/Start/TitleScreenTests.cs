using System.IO;
using MelbeTiaGames.Host;
using MelbeTiaGames.Tools.SaveGame;
using UnityEngine;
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
            SaveGameInSlot(1, "hasCompletedTutorial");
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
            slots[0].GetComponent<Button>().onClick.Invoke();
            slots[1].GetComponent<Button>().onClick.Invoke();
            RunUntil(() => IsLoaded("TutorialGyro"));
            Assert.True(File.Exists(Path.Combine(Application.persistentDataPath, "SaveGame0.json")));
            Assert.False(IsLoaded("Title"));
            Assert.False(IsLoaded("Town"));
            Assert.Empty(EngineLoop.Exceptions);
        }

        [Theory]
        [InlineData("Town", "hasCompletedTutorial", "hasEnteredDigsiteInTutorial")]
        [InlineData("DigsiteFoothills", "hasEnteredDigsiteInTutorial", "hasCrashLandedInTutorial")]
        [InlineData("Tutorial", "hasLeftVaultInTutorial")]
        [InlineData("TutorialGyro")]
        public void ContinuingASaveStartsAfterItsFurthestTutorialStep(string firstScene, params string[] tutorialSteps)
        {
            OpenTitle();
            SaveGameInSlot(2, tutorialSteps);
            OpenSaveSlots().GetComponentsInChildren<SaveSlotView>()[2].GetComponent<Button>().onClick.Invoke();
            RunUntil(() => IsLoaded(firstScene));
            Assert.False(File.Exists(Path.Combine(Application.persistentDataPath, "SaveGame0.json")));
            Assert.Empty(EngineLoop.Exceptions);
        }

        private static void SaveGameInSlot(int slot, params string[] tutorialSteps)
        {
            SaveGameManager saves = SaveGameManager.Instance;
            SaveGameData save = saves.CreateNewSaveFile(slot);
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
            Rewired.ReInput.controllers.Keyboard.SetButton(0, true);
            SaveGameSelectMenu menu = Object.FindObjectOfType<TitleScreenDialog>().GetComponentInChildren<SaveGameSelectMenu>();
            RunUntil(() => menu.IsShown);
            return menu;
        }

        private static void Press(int action)
        {
            Rewired.ReInput.players.GetPlayer(0).SetButton(action, true);
            EngineLoop.RunFrame();
            Rewired.ReInput.players.GetPlayer(0).SetButton(action, false);
        }
    }
}
