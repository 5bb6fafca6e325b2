/*
 * Drives the launcher scene in two ways. The first case sets a launch target, then checks that the
 * launcher marks the tutorial done, builds a world with four placed quests across five biomes, and
 * hands off to the Foothills landing zone. The second case names a scene in player prefs and
 * checks that the launcher goes to that scene instead. Both cases rely on the seed set in the
 * constructor.
 */
using System.Linq;
using MelbeTiaGames.Host;
using MelbeTiaGames.Sparklite.Launcher;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace MelbeTiaGames.Tests.Start
{
    public class QuickStartTests : StartTest
    {
        /// <summary>
        /// The base constructors run first, so this seed replaces the one the engine base sets.
        /// </summary>
        public QuickStartTests()
        {
            // The launcher asks for a random seed; this one's first world passes the validator. (Of
            // the fallback's fixed seeds, -73274 fails here and leaves no world at all.)
            Random.InitState(1);
        }

        [Fact]
        public void LauncherMarksTheTutorialDoneGeneratesTheWorldAndLoadsItsLandingZone()
        {
            LauncherScenes.SetLaunchTarget(BiomeID.Foothills, RoomInfo.Category.LandingZone);
            SceneManager.LoadScene(LauncherScenes.SceneName);
            // Once the scene loader exists, the save, the desired biome and the desired portal are
            // already set, before the generated zone has finished loading.
            RunUntil(() => SceneLoader.CurrentSceneLoader != null);

            SaveGameData save = ApplicationManager.Instance.CurrentSaveGameData;
            Assert.True(save.TutorialProgress.GetBool(SaveGameKeyLibrary.Instance.HasCompletedTutorial));
            WorldBlueprint world = save.CurrentWorldBlueprint;
            // Quest names are compared in their placed order, so a change to the seed or to the
            // generation order fails here.
            Assert.Equal(new[] { "TwinExplorers", "Racer", "BioLab", "MonsterHunter" }, world.WorldGrid.PlacedQuests.Select(quest => quest.name));
            // Only cells that have a room info count, and both sides are sorted, so biome order
            // does not matter.
            Assert.Equal(
                new[] { BiomeID.Foothills, BiomeID.Forest, BiomeID.Swamp, BiomeID.Desert, BiomeID.Mountains }.OrderBy(biome => biome),
                world.WorldGrid.GetEnumerableEntries().Where(entry => entry.Item2.Room.RoomInfo != null).Select(entry => entry.Item2.Room.BiomeID).Distinct().OrderBy(biome => biome));
            RoomBlueprint landingZone = world.GetRoomBlueprintAtCell(world.GetCellForCategoryInBiome(BiomeID.Foothills, RoomInfo.Category.LandingZone));
            Assert.Equal(BiomeID.Foothills, ApplicationManager.Instance.DesiredBiomeID);
            // The desired portal is the landing zone's interior door, so the player arrives
            // through that door.
            Assert.Equal(landingZone.DoorBindings.InteriorDoor.PortalID, ApplicationManager.Instance.DesiredPortalID);

            RunUntil(() => IsLoaded("GeneratedZone"));
            Assert.False(IsLoaded(LauncherScenes.SceneName));
            Assert.Empty(EngineLoop.Exceptions);
        }

        [Fact]
        public void LauncherGoesBackToTheTestersLastSceneWhenOneIsNamed()
        {
            // A scene named under this key sends the launcher back to that scene, but the world
            // blueprint is still created.
            PlayerPrefs.SetString(SparkliteLauncherManager.KeyForSceneName, "Town");
            SceneManager.LoadScene(LauncherScenes.SceneName);
            RunUntil(() => IsLoaded("Town"));
            Assert.NotNull(ApplicationManager.Instance.CurrentSaveGameData.CurrentWorldBlueprint);
            Assert.False(IsLoaded("GeneratedZone"));
            Assert.Empty(EngineLoop.Exceptions);
        }
    }
}
