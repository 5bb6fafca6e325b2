/*
 * Runs the game's start headless. It registers the start and launcher scenes, prints each scene
 * load and loads either Logos or the launcher scene. It then advances frames through RunUntil
 * until each milestone condition holds: title screen, save select, scene load, first level, or,
 * for the launcher, the generated level. RunUntil shares lastState across all waits, so a level
 * manager state is printed only when it changes. At the end every recorded fault is printed, and
 * the exit code is 0 only if the last milestone was reached.
 */
using System;
using System.IO;
using System.Linq;
using MelbeTiaGames.Tools;
using MelbeTiaGames.Tools.SaveGame;
using MelbeTiaGames.Sparklite.UI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace MelbeTiaGames.Host
{
    /// <summary>
    /// The start: does the engine's part for the game's scripts. It registers the scenes of the
    /// start, loads the first one, runs the frame loop and prints what happens; then it plays the
    /// title screen as a player would. "launcher" starts at the quick-start launcher instead.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Frame cap applied separately to each RunUntil wait, not to the whole run.
        /// </summary>
        private const int MaxFrames = 3000;

        /// <summary>
        /// EngineLoop.Exceptions is never cleared here, so the count covers the whole run. A wait
        /// stops once a sixth fault is recorded.
        /// </summary>
        private const int MaxFaults = 5;

        private static string lastState;

        /// <summary>
        /// Entry point.
        /// </summary>
        public static int Main(string[] args)
        {
            // Only an exact first argument of "launcher" switches mode; any other arguments are
            // ignored.
            bool launcher = args.Length > 0 && args[0] == "launcher";
            if (launcher)
            {
                // The launch target is set before LauncherScenes.Register runs.
                LauncherScenes.SetLaunchTarget(BiomeID.Foothills, RoomInfo.Category.LandingZone);
            }

            StartScenes.Register();
            LauncherScenes.Register();
            SceneManager.sceneLoaded += (scene, mode) => Program.Print("scene loaded: " + scene.name + " (" + mode + ")");

            string firstScene = launcher ? LauncherScenes.SceneName : "Logos";
            Program.Print("start: scene " + firstScene);
            SceneManager.LoadScene(firstScene);
            bool reachedEnd = launcher ? Program.RunLauncher() : Program.RunTitle();
            // Faults are printed whether or not the end was reached.
            foreach (Exception exception in EngineLoop.Exceptions)
            {
                Program.Print("fault: " + exception.GetType().Name + ": " + exception.Message);
            }

            Program.Print(reachedEnd ? "end of the start reached" : "the start stopped before its end");
            return reachedEnd ? 0 : 1;
        }

        private static bool RunTitle()
        {
            if (!Program.RunUntil(() => Program.Dialog<TitleScreenDialog>() != null, "the title screen"))
            {
                return false;
            }

            Program.Print("dialog shown: TitleScreenDialog");
            Program.Print("player presses a key");
            // The key is held for exactly one frame and released after it.
            Rewired.ReInput.controllers.Keyboard.SetButton(0, true);
            EngineLoop.RunFrame();
            Rewired.ReInput.controllers.Keyboard.SetButton(0, false);
            SaveGameSelectMenu menu = Program.Dialog<TitleScreenDialog>().GetComponentInChildren<SaveGameSelectMenu>();
            if (!Program.RunUntil(() => menu.IsShown, "the save game select menu"))
            {
                return false;
            }

            Program.Print("dialog shown: SaveGameSelectMenu, primary player " + (Player.Primary != null ? "created" : "missing"));
            SaveSlotView[] slots = menu.GetComponentsInChildren<SaveSlotView>();
            int slot = -1;
            // Picks the first empty slot. With slot 0 saved and slots 1 and 2 empty, the result is
            // 1. Slot view i is paired with save data index i.
            for (int i = 0; i < slots.Length; i++)
            {
                bool isSaved = SaveGameManager.Instance.GetSaveGameDataAtIndex(i) != null;
                Program.Print("  save slot " + i + ": " + (isSaved ? "saved game" : "empty"));
                slot = slot < 0 && !isSaved ? i : slot;
            }

            // If every slot is saved, slot stays -1 and Max turns it into 0.
            slot = Math.Max(slot, 0);
            Program.Print("player picks save slot " + slot);
            // Simulates a pointer click on the chosen slot's Button.
            slots[slot].GetComponent<Button>().OnPointerClick(new PointerEventData(EventSystem.current));
            if (!Program.RunUntil(() => SceneLoader.CurrentSceneLoader != null, "the scene load"))
            {
                return false;
            }

            // FirstOrDefault gives null when no matching file exists, and the name then prints
            // empty.
            Program.Print("save file: " + Path.GetFileName(Directory.GetFiles(Application.persistentDataPath, "SaveGame" + slot + ".json").FirstOrDefault()));
            Program.Print("SceneLoader loads: " + SceneLoader.CurrentSceneLoader.Get<string>("nextSceneName"));
            return Program.RunUntil(() => SceneManager.GetSceneByName(SceneLoader.CurrentSceneLoader.Get<string>("nextSceneName")).isLoaded, "the first level");
        }

        private static bool RunLauncher()
        {
            if (!Program.RunUntil(() => SceneLoader.CurrentSceneLoader != null, "the load request"))
            {
                return false;
            }

            SaveGameData save = ApplicationManager.Instance.CurrentSaveGameData;
            Program.Print("tutorial marked done: " + save.TutorialProgress.GetBool(SaveGameKeyLibrary.Instance.HasCompletedTutorial));
            RoomGridBlueprint grid = save.CurrentWorldBlueprint.WorldGrid;
            Program.Print(
                "world generated: seed " + save.LastWorldSeed + ", " + grid.Dimensions.x + "x" + grid.Dimensions.y
                + " cells, quests placed: " + string.Join(", ", grid.PlacedQuests.Select(quest => quest.name)));
            // Skips entries without RoomInfo, groups the remaining rooms by biome, then counts
            // each biome's rooms per category. A biome with three rooms, two of one category and
            // one of another, prints two category counts.
            foreach (IGrouping<BiomeID, RoomBlueprint> biome in grid.GetEnumerableEntries().Select(entry => entry.Item2.Room).Where(room => room.RoomInfo != null).GroupBy(room => room.BiomeID))
            {
                Program.Print(
                    "  " + biome.Key + ": " + biome.Count() + " rooms ("
                    + string.Join(", ", biome.GroupBy(room => room.Category).Select(category => category.Key + " " + category.Count())) + ")");
            }

            Program.Print("load requested: generated level of " + ApplicationManager.Instance.DesiredBiomeID + ", portal " + ApplicationManager.Instance.DesiredPortalID);
            if (!Program.RunUntil(() => SceneManager.GetSceneByName("GeneratedZone").isLoaded, "the generated level"))
            {
                return false;
            }

            Program.Print("scene created: GeneratedZone, holding " + SceneManager.GetSceneByName("GeneratedZone").GetRootGameObjects().Length + " objects");
            return true;
        }

        /// <summary>
        /// The condition is checked before each frame, so a condition that already holds returns
        /// without running any frame. The fault check also comes before the frame.
        /// </summary>
        private static bool RunUntil(Func<bool> condition, string what)
        {
            for (int frame = 0; frame < Program.MaxFrames; frame++)
            {
                if (condition())
                {
                    return true;
                }

                if (EngineLoop.Exceptions.Count > Program.MaxFaults)
                {
                    break;
                }

                EngineLoop.RunFrame();
                string state = LevelManager.Instance?.StateMachineInstance?.CurrentStateName;
                // Keeps only the text after the last '+'. "Outer+Playing" becomes "Playing", and a
                // name with no '+' stays whole because LastIndexOf returns -1.
                state = state == null ? null : LevelManager.Instance.GetType().Name + " " + state.Substring(state.LastIndexOf('+') + 1);
                if (state != null && state != Program.lastState)
                {
                    Program.Print("level manager: " + state);
                }

                // lastState is also updated to null, so a state that returns after a null gap is
                // printed again.
                Program.lastState = state;
            }

            Program.Print("not reached: " + what);
            return false;
        }

        private static T Dialog<T>()
            where T : UIDialog
        {
            // Counts a dialog only while it is shown; a hidden one yields null.
            T dialog = UnityEngine.Object.FindObjectOfType<T>();
            return dialog != null && dialog.IsShown ? dialog : null;
        }

        private static void Print(string line)
        {
            // Prefixes unscaled time, right-aligned to six characters with two decimals. A time of
            // 1.5 prints as "[  1.50s]".
            Console.WriteLine("[{0,6:0.00}s] {1}", Time.unscaledTime, line);
        }
    }
}
