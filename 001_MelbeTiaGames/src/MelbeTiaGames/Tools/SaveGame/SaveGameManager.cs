namespace MelbeTiaGames.Tools.SaveGame
{
    using System.Collections.Generic;
    using System.IO;
    using UnityEngine;

    /// <summary>
    /// Keeps the save games: one a slot, each in the file "SaveGame{slot}.json" under
    /// <see cref="Application.persistentDataPath"/>, holding the save's serialized fields as JSON
    /// (see <see cref="SaveGameSerializer"/>). A save is read over a copy of
    /// <see cref="InitialSaveGame"/> when first asked for, which runs its version upgrade, and
    /// stays loaded until unloaded.
    /// </summary>
    public class SaveGameManager : Singleton<SaveGameManager>
    {
        [NotNull]
        [SerializeField]
        [Tooltip("The save a new game starts from.")]
        private SaveGameData initialSaveGame;

        private readonly Dictionary<int, SaveGameData> loadedGames = new Dictionary<int, SaveGameData>();

        private int currentGameIndex;

        /// <summary>
        /// The save a new game starts from.
        /// </summary>
        public SaveGameData InitialSaveGame
        {
            get { return this.initialSaveGame; }
        }

        /// <summary>
        /// Makes the save in slot <paramref name="index"/> the current one.
        /// </summary>
        public void SetCurrentGameIndex(int index)
        {
            this.currentGameIndex = index;
        }

        /// <summary>
        /// The current slot's save, or null when the slot is empty.
        /// </summary>
        public SaveGameData GetCurrentSaveGame()
        {
            return this.GetSaveGameDataAtIndex(this.currentGameIndex);
        }

        /// <summary>
        /// The save in slot <paramref name="index"/>, read from its file if not loaded yet, or
        /// null when the slot is empty.
        /// </summary>
        public SaveGameData GetSaveGameDataAtIndex(int index)
        {
            if (this.loadedGames.TryGetValue(index, out SaveGameData saveGame))
            {
                return saveGame;
            }

            string path = SaveGameManager.GetSaveFilePath(index);
            if (!File.Exists(path))
            {
                return null;
            }

            saveGame = Object.Instantiate(this.initialSaveGame);
            SaveGameSerializer.FromJsonOverwrite(File.ReadAllText(path), saveGame);
            saveGame.LoadSerializedAssets();
            this.loadedGames[index] = saveGame;
            return saveGame;
        }

        /// <summary>
        /// Starts a new game in slot <paramref name="index"/> and writes its file.
        /// </summary>
        public SaveGameData CreateNewSaveFile(int index)
        {
            SaveGameData saveGame = this.CreateNewGame(index);
            SaveGameManager.Write(saveGame, index);
            return saveGame;
        }

        /// <summary>
        /// Writes the current save to its file.
        /// </summary>
        public void SaveCurrentGame()
        {
            if (this.loadedGames.TryGetValue(this.currentGameIndex, out SaveGameData saveGame))
            {
                SaveGameManager.Write(saveGame, this.currentGameIndex);
            }
        }

        /// <summary>
        /// Replaces the current save with a new game (its file is written on the next save).
        /// </summary>
        public SaveGameData ResetCurrentGame()
        {
            this.UnloadGame(this.currentGameIndex);
            return this.CreateNewGame(this.currentGameIndex);
        }

        /// <summary>
        /// Deletes the file of slot <paramref name="index"/>; a loaded save stays loaded.
        /// </summary>
        public void DeleteSaveFile(int index)
        {
            File.Delete(SaveGameManager.GetSaveFilePath(index));
        }

        /// <summary>
        /// Forgets the loaded save of slot <paramref name="index"/>; it is read again from its file
        /// when next asked for.
        /// </summary>
        public void UnloadGame(int index)
        {
            if (this.loadedGames.TryGetValue(index, out SaveGameData saveGame))
            {
                this.loadedGames.Remove(index);
                Object.Destroy(saveGame);
            }
        }

        private static string GetSaveFilePath(int index)
        {
            return Path.Combine(Application.persistentDataPath, "SaveGame" + index + ".json");
        }

        private static void Write(SaveGameData saveGame, int index)
        {
            File.WriteAllText(SaveGameManager.GetSaveFilePath(index), SaveGameSerializer.ToJson(saveGame));
        }

        private SaveGameData CreateNewGame(int index)
        {
            SaveGameData saveGame = Object.Instantiate(this.initialSaveGame);
            saveGame.SetupInstance();
            this.loadedGames[index] = saveGame;
            return saveGame;
        }
    }
}
