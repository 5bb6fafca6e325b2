using System;
using MelbeTiaGames.Sparklite.UI;
using UnityEngine;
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
        private const int MaxFrames = 3000;

        private static string lastState;

        /// <summary>
        /// Entry point.
        /// </summary>
        public static int Main(string[] args)
        {
            bool launcher = args.Length > 0 && args[0] == "launcher";
            StartScenes.Register();
            LauncherScenes.Register();
            SceneManager.sceneLoaded += (scene, mode) => Program.Print("scene loaded: " + scene.name + " (" + mode + ")");

            string firstScene = launcher ? LauncherScenes.SceneName : "Logos";
            Program.Print("start: scene " + firstScene);
            SceneManager.LoadScene(firstScene);
            bool reachedEnd = launcher ? Program.RunLauncher() : Program.RunTitle();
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
            Rewired.ReInput.controllers.Keyboard.SetButton(0, true);
            EngineLoop.RunFrame();
            Rewired.ReInput.controllers.Keyboard.SetButton(0, false);
            SaveGameSelectMenu menu = Program.Dialog<TitleScreenDialog>().GetComponentInChildren<SaveGameSelectMenu>();
            if (!Program.RunUntil(() => menu.IsShown, "the save game select menu"))
            {
                return false;
            }

            Program.Print("dialog shown: SaveGameSelectMenu, primary player " + (Player.Primary != null ? "created" : "missing"));
            Program.Print("player picks save slot 0");
            menu.GetComponentInChildren<SaveSlotView>().GetComponent<Button>().onClick.Invoke();
            return Program.RunUntil(() => SceneManager.GetSceneByName("TutorialGyro").isLoaded, "the first level");
        }

        private static bool RunLauncher()
        {
            return Program.RunUntil(() => SceneManager.GetSceneByName("GeneratedZone").isLoaded, "the generated level");
        }

        private static bool RunUntil(Func<bool> condition, string what)
        {
            for (int frame = 0; frame < Program.MaxFrames; frame++)
            {
                if (condition())
                {
                    return true;
                }

                EngineLoop.RunFrame();
                string state = LevelManager.Instance != null && LevelManager.Instance.StateMachineInstance != null
                    ? LevelManager.Instance.GetType().Name + " " + LevelManager.Instance.StateMachineInstance.CurrentStateName.Substring(LevelManager.Instance.StateMachineInstance.CurrentStateName.LastIndexOf('+') + 1)
                    : null;
                if (state != null && state != Program.lastState)
                {
                    Program.Print("level manager: " + state);
                }

                Program.lastState = state;
            }

            Program.Print("not reached: " + what);
            return false;
        }

        private static T Dialog<T>()
            where T : UIDialog
        {
            T dialog = UnityEngine.Object.FindObjectOfType<T>();
            return dialog != null && dialog.IsShown ? dialog : null;
        }

        private static void Print(string line)
        {
            Console.WriteLine("[{0,6:0.00}s] {1}", Time.unscaledTime, line);
        }
    }
}
