/*
 * Checks two ways into a new scene through the scene loader. The load-scene action passes through
 * the loading screen and steps the new level manager through its states. The start-run action
 * resets the run's data and builds the generated zone from the scene creator's prefab. The
 * constructor subscribes to the loader's static pre-unload event and Dispose unsubscribes, so the
 * list of unloaded names holds only this test's unloads.
 */
using System.Collections.Generic;
using MelbeTiaGames.Host;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace MelbeTiaGames.Tests.Start
{
    public class SceneLoadingTests : StartTest
    {
        private readonly List<string> unloaded = new List<string>();

        public SceneLoadingTests()
        {
            SceneLoader.PreUnloadPreviousScene += this.RecordUnload;
        }

        public override void Dispose()
        {
            SceneLoader.PreUnloadPreviousScene -= this.RecordUnload;
            base.Dispose();
        }

        [Fact]
        public void LoadSceneActionShowsTheLoadScreenThenRunsTheNewLevelThroughItsStates()
        {
            OpenTitle();
            LevelManager oldLevel = LevelManager.Instance;
            // This reloads Title itself, so the level manager captured above is what tells the old
            // level apart from the new one.
            Objects.Child(null, "Exit").AddComponent<LoadScene>().Set("sceneName", "Title").ExecuteAction();
            // A second request while a load runs is dropped.
            SceneLoader.LoadScene("Town");
            RunUntil(() => IsLoaded("Loading"));
            EngineLoop.RunFrame();
            // One frame after the loading scene appears, the companion image is still off and the
            // loading icon is in its Idle state.
            Assert.False(Object.FindObjectOfType<LoadScreen>().Get<GameObject>("companionImage").activeSelf);
            Assert.Equal(Animator.StringToHash("Idle"), Object.FindObjectOfType<LoadingIcon>().GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).shortNameHash);
            float loadStart = Time.time;

            List<string> states = new List<string>();
            RunUntil(
                () =>
                {
                    // A state is recorded only for the new level manager and only when it differs
                    // from the last one recorded, so the list holds each state once, in order.
                    if (LevelManager.Instance != null && LevelManager.Instance != oldLevel && LevelState != (states.Count > 0 ? states[states.Count - 1] : null))
                    {
                        states.Add(LevelState);
                    }

                    return LevelState == "Running" && LevelManager.Instance != oldLevel;
                });

            Assert.Equal(new[] { "WaitForSceneLoad", "WaitForLevelSetup", "UnloadingSceneLoader", "SpawnPlayers", "Running" }, states);
            // The time is counted from the loading screen's first frame, so the load must take at
            // least 1.5 seconds of game time.
            Assert.True(Time.time - loadStart >= 1.5f);
            // Only Title is unloaded: Town, asked for during the load, never loads, and the
            // loader's scene and object are both gone afterwards.
            Assert.Equal(new[] { "Title" }, this.unloaded);
            Assert.False(IsLoaded("Loading"));
            Assert.False(IsLoaded("Town"));
            Assert.Null(SceneLoader.CurrentSceneLoader);
            Assert.Null(GameObject.Find("_SceneLoader"));
            Assert.Empty(EngineLoop.Exceptions);
        }

        [Fact]
        public void StartRunActionResetsTheRunAndLoadsAGeneratedLevelBuiltBySceneCreator()
        {
            OpenTitle();
            GameObject levelPrefab = Objects.Prefab("GeneratedLevel", go => { });
            SceneCreator.Instance.SetItems("defaultPrefabsInScene", levelPrefab);
            SaveGameData save = ApplicationManager.Instance.CurrentSaveGameData;
            // These flags are set beforehand so the reset can be seen: the action counts one run,
            // clears the skip flag and sets the end scenario back to Death.
            save.ShouldSkipNextWorldGen = true;
            save.GameEndScenario = GameEndScenario.BossKilled;
            Player.CreateDefault().PlayerObject = Objects.Child(null, "Hero");

            GameObject door = Objects.Child(null, "Door", typeof(LoadZone));
            // The action reads the biome and the starting room category from the door's load zone.
            door.GetComponent<LoadZone>().Set("zoneBiomeID", BiomeID.Swamp).Set("startingRoomCategory", RoomInfo.Category.LandingZone);
            door.AddComponent<StartRun>().ExecuteAction();
            Assert.Equal(1, save.NumRuns);
            Assert.False(save.ShouldSkipNextWorldGen);
            Assert.Equal(GameEndScenario.Death, save.GameEndScenario);

            RunUntil(() => IsLoaded("GeneratedZone"));
            EngineLoop.RunFrames(2);
            Assert.Equal(BiomeID.Swamp, ApplicationManager.Instance.DesiredBiomeID);
            Assert.Equal(-1, ApplicationManager.Instance.DesiredPortalID);
            Assert.Equal("GeneratedZone", SceneManager.GetActiveScene().name);
            // The zone's only root object is the prefab's clone, which shows that the scene
            // creator supplied the level.
            Assert.Equal("GeneratedLevel(Clone)", Assert.Single(SceneManager.GetActiveScene().GetRootGameObjects()).name);
            Assert.Empty(EngineLoop.Exceptions);
        }

        /// <summary>
        /// Handles the loader's pre-unload event and keeps scene names in the order they are
        /// unloaded.
        /// </summary>
        private void RecordUnload(Scene scene)
        {
            this.unloaded.Add(scene.name);
        }
    }
}
