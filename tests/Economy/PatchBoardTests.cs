using System.Linq;
using MelbeTiaGames.Host;
using UnityEngine;
using Xunit;

namespace MelbeTiaGames.Tests.Economy
{
    public class PatchBoardTests : EconomyTest
    {
        [Fact]
        public void PatchesFitOnTheBoardByItsRulesAndComeBackWithTheSave()
        {
            Gear magnet = Objects.Asset<Gear>("Magnet");
            Patch magnetPatch = Objects.Asset<Patch>("MagnetPatch").Set("gearWhenEquipped", magnet);
            this.Patches.Add(magnetPatch);
            this.Start();
            PatchBoard board = this.Hero.PatchBoard;
            Health health = this.Hero.GetComponent<HealthUser>().Health;

            board.EquipPatch(this.BigPatch, 0);
            Assert.False(board.CanFitPatch(Vector2Int.one, 4));
            Assert.False(board.CanFitPatch(this.WidePatch.PatchSize, 2));
            board.EquipPatch(this.WidePatch, 6);
            board.EquipPatch(this.WidePatch, 7);
            board.EquipPatch(this.HealthPatch, 2);
            board.EquipPatch(magnetPatch, 5);
            board.EquipPatch(this.HealthPatch, 8);

            Assert.Equal(new[] { this.BigPatch, this.HealthPatch, magnetPatch, this.WidePatch, this.HealthPatch }, board.EquippedPatches.Where(p => p != this.EmptyPatch));
            Assert.All(Enumerable.Range(0, 9), i => Assert.False(board.CanFitPatch(Vector2Int.one, i)));
            Assert.Equal(14, health.MaxHealth);
            Assert.Equal(14, this.Save.SavedHealthPoints.Max);
            Assert.True(this.Inventory.HasGear(magnet));

            board.UnequipPatch(4);
            Assert.True(board.IsPatchEquipped(this.BigPatch));
            board.UnequipPatch(0);
            board.UnequipPatch(8);
            board.UnequipPatch(5);
            Assert.True(board.CanFitPatch(this.BigPatch.PatchSize, 0));
            Assert.Equal(12, health.MaxHealth);
            Assert.False(this.Inventory.HasGear(magnet));

            board.UpgradePatchBoardSize();
            Assert.Equal(4, board.Size);
            Assert.Same(this.WidePatch, board.EquippedPatches[8]);
            Assert.Same(this.HealthPatch, board.EquippedPatches[2]);
            Assert.True(board.CanFitPatch(this.BigPatch.PatchSize, 10));
            Assert.False(board.CanFitPatch(Vector2Int.one, 9));

            this.LoadLevel();
            board = this.Hero.PatchBoard;
            Assert.Equal(4, board.Size);
            Assert.Same(this.WidePatch, board.EquippedPatches[8]);
            Assert.False(board.CanFitPatch(Vector2Int.one, 9));
            Assert.Equal(12, this.Hero.GetComponent<HealthUser>().Health.MaxHealth);
            Assert.Empty(EngineLoop.Exceptions);
        }
    }
}
