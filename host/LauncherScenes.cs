using MelbeTiaGames.Sparklite.Launcher;
using MelbeTiaGames.Sparklite.WorldGen;
using UnityEngine;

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
            Objects.RegisterScene(LauncherScenes.SceneName, LauncherScenes.BuildLauncher);
        }

        /// <summary>
        /// Tells the launcher, as a tester's editor setting would, to land in
        /// <paramref name="biome"/> at its room of <paramref name="door"/>.
        /// </summary>
        public static void SetLaunchTarget(BiomeID biome, RoomInfo.Category door)
        {
            PlayerPrefs.SetInt(SparkliteLauncherManager.KeyForBiomeID, (int)biome);
            PlayerPrefs.SetInt(SparkliteLauncherManager.KeyForDoorIndex, (int)door);
        }

        /// <summary>
        /// The launcher scene: SparkliteLauncherManager and WorldGeneratorTrigger on one object.
        /// </summary>
        public static void BuildLauncher()
        {
            GameObject launcher = Objects.Child(null, "SparkliteLauncherManager");
            WorldGeneratorTrigger generator = launcher.AddComponent<WorldGeneratorTrigger>()
                .Set("crewCard", Objects.Asset<GenericReward>("CrewCard"));
            launcher.AddComponent<SparkliteLauncherManager>().Set("worldGenerator", generator);
        }
    }
}
