using MelbeTiaGames.Sparklite.Launcher;
using MelbeTiaGames.Sparklite.WorldGen;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace MelbeTiaGames.Host
{
    /// <summary>
    /// The quick-start launcher's scene: SparkliteLauncherManager with its world generator.
    /// </summary>
    public static class LauncherScenes
    {
        /// <summary>
        /// The launcher scene's name.
        /// </summary>
        public const string SceneName = "SparkliteLauncher";

        /// <summary>
        /// Registers the launcher scene's builder with the engine.
        /// </summary>
        public static void Register()
        {
            SceneManager.RegisterSceneBuilder(LauncherScenes.SceneName, LauncherScenes.BuildLauncher);
        }

        /// <summary>
        /// The launcher scene: SparkliteLauncherManager and WorldGeneratorTrigger on one object.
        /// </summary>
        public static void BuildLauncher()
        {
            GameObject launcher = Objects.Child(null, "SparkliteLauncherManager");
            WorldGeneratorTrigger generator = launcher.AddComponent<WorldGeneratorTrigger>();
            launcher.AddComponent<SparkliteLauncherManager>().Set("worldGenerator", generator);
        }
    }
}
