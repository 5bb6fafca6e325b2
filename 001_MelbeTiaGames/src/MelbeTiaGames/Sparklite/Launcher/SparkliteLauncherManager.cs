using System.Collections.Concurrent;
using UnityEngine;
using UnityEngine.SceneManagement;
using MelbeTiaGames.Sparklite.WorldGen;

namespace MelbeTiaGames.Sparklite.Launcher
{
	/// <summary>
	/// This class is the main point of entry for when a developer wants to just launch into
	/// the game immediately for testing purposes.
	/// </summary>
	public class SparkliteLauncherManager : LevelManager
	{
		// Static string keys, so scripts can send data to the launcher using PlayerPrefs
		public static readonly string KeyForSceneName = "SparkliteLauncher.SceneName";
		public static readonly string KeyForBiomeID = "SparkliteLauncher.BiomeID";
		public static readonly string KeyForDoorIndex = "SparkliteLauncher.DoorIndex";

		[SerializeField, NotNull]
		private WorldGeneratorTrigger worldGenerator;

		public override bool IsProductionGameLevel => false;

		protected override void OnWaitForLevelSetupComplete()
		{
			// Marks the tutorial as done before the world is built, so the tester lands in the
			// game as if the tutorial had been played.
			var saveGame = ApplicationManager.Instance.CurrentSaveGameData;
			saveGame.TutorialProgress.SetBool(SaveGameKeyLibrary.Instance.HasCompletedTutorial, true);
			int starterBiomeID = PlayerPrefs.GetInt(KeyForBiomeID);
			string lastLoadedScene = PlayerPrefs.GetString(KeyForSceneName);
			// The door index is cast to a room category below, so 0 selects the category's first
			// enum value.
			int doorIndex = PlayerPrefs.GetInt(KeyForDoorIndex, 0);
			// Seed 0 asks the generator for a random seed, so each launch builds a new world layout.
			worldGenerator.GenerateAndSaveWorld(0);
			// Clears map progress after generation so the new world starts with nothing explored.
			saveGame.ResetWorldMapProgress();

			if (string.IsNullOrEmpty(lastLoadedScene))
			{
				// If no scene was saved, go ahead and load landing area for convenience
				ApplicationManager.Instance.LoadIntoGeneratedScene((BiomeID)starterBiomeID, (RoomInfo.Category)doorIndex, 0);
			}
			else
			{
				// This is a pretty bald-faced scene load, since all state will be erased by this
				SceneLoader.LoadScene(lastLoadedScene, null, false);
			}
		}
	}
}
