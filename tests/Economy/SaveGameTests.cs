using MelbeTiaGames.Host;
using MelbeTiaGames.Tools.SaveGame;
using UnityEngine;
using Xunit;

namespace MelbeTiaGames.Tests.Economy
{
    public class SaveGameTests : EconomyTest
    {
        [Fact]
        public void SaveMadeThroughManagerReadsBackWithItsData()
        {
            this.Start();
            this.Inventory.AddCurrencyAmount(new CurrencyAmount(this.Scrap, 30));
            this.Inventory.AddReward(this.HealthPatch);
            this.Save.SaveInventory(this.Inventory);
            SaveGameManager.Instance.SaveCurrentGame();
            SaveGameManager.Instance.UnloadGame(0); System.Console.WriteLine(System.IO.File.ReadAllText(System.IO.Path.Combine(Application.persistentDataPath, "SaveGame0.json")));

            SaveGameData loaded = SaveGameManager.Instance.GetSaveGameDataAtIndex(0);
            Inventory inventory = loaded.GetSavedInventory();
            Assert.Equal(30, inventory.GetAmountOfCurrency(this.Scrap));
            Assert.Empty(EngineLoop.Exceptions);
        }
    }
}
