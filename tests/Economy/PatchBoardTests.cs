/*
 * Exercises the hero's patch board: where patches of different sizes fit on its grid of cells, how
 * equipping changes max health, gear and the save, how the board grows, and how the patch menu at
 * a patch machine places and fuses patches. Cells are numbered row by row, so on the starting
 * 3-wide board cell 4 is the centre. Tests equip either through the board directly or by selecting
 * slots and pressing submit in the menu, then check the board, the inventory and the saved data.
 */
using System.Linq;
using MelbeTiaGames.Host;
using MelbeTiaGames.Sparklite.UI;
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
            // Equipping this patch grants the magnet gear, and unequipping it takes the gear back.
            Patch magnetPatch = Objects.Asset<Patch>("MagnetPatch").Set("gearWhenEquipped", magnet);
            this.Patches.Add(magnetPatch);
            this.Start();
            PatchBoard board = this.Hero.PatchBoard;
            Health health = this.Hero.GetComponent<HealthUser>().Health;

            // BigPatch is 2 by 2, so at 0 it covers 0, 1, 3 and 4, and a 1 by 1 patch no longer
            // fits at 4.
            board.EquipPatch(this.BigPatch, 0);
            Assert.False(board.CanFitPatch(Vector2Int.one, 4));
            // WidePatch is two cells wide, so at 2, the last column, it would run off the board.
            Assert.False(board.CanFitPatch(this.WidePatch.PatchSize, 2));
            board.EquipPatch(this.WidePatch, 6);
            // Cell 7 is already covered by the wide patch at 6, so this equip is refused and only
            // one WidePatch appears in the list below.
            board.EquipPatch(this.WidePatch, 7);
            board.EquipPatch(this.HealthPatch, 2);
            board.EquipPatch(magnetPatch, 5);
            board.EquipPatch(this.HealthPatch, 8);

            Assert.Equal(new[] { this.BigPatch, this.HealthPatch, magnetPatch, this.WidePatch, this.HealthPatch }, board.EquippedPatches.Where(p => p != this.EmptyPatch));
            Assert.All(Enumerable.Range(0, 9), i => Assert.False(board.CanFitPatch(Vector2Int.one, i)));
            // Max health 14 is 10 plus 2 for each of the two HealthPatches, and the saved maximum
            // follows it.
            Assert.Equal(14, health.MaxHealth);
            Assert.Equal(14, this.Save.SavedHealthPoints.Max);
            Assert.True(this.Inventory.HasGear(magnet));

            // Cell 4 is covered by BigPatch but is not where it was equipped, so unequipping there
            // leaves BigPatch in place; it comes off through cell 0.
            board.UnequipPatch(4);
            Assert.True(board.IsPatchEquipped(this.BigPatch));
            board.UnequipPatch(0);
            board.UnequipPatch(8);
            board.UnequipPatch(5);
            Assert.True(board.CanFitPatch(this.BigPatch.PatchSize, 0));
            // One HealthPatch is left, giving 12, and the magnet gear is gone along with its
            // patch.
            Assert.Equal(12, health.MaxHealth);
            Assert.False(this.Inventory.HasGear(magnet));

            // Growing to 4 wide keeps each patch's row and column. WidePatch moves from 6 to 8 and
            // so covers 9, HealthPatch stays at 2, and BigPatch now fits at 10, covering 10, 11,
            // 14 and 15.
            board.UpgradePatchBoardSize();
            Assert.Equal(4, board.Size);
            Assert.Same(this.WidePatch, board.EquippedPatches[8]);
            Assert.Same(this.HealthPatch, board.EquippedPatches[2]);
            Assert.True(board.CanFitPatch(this.BigPatch.PatchSize, 10));
            Assert.False(board.CanFitPatch(Vector2Int.one, 9));

            // The board size, placements and max health come back after the level is reloaded.
            this.LoadLevel();
            board = this.Hero.PatchBoard;
            Assert.Equal(4, board.Size);
            Assert.Same(this.WidePatch, board.EquippedPatches[8]);
            Assert.False(board.CanFitPatch(Vector2Int.one, 9));
            Assert.Equal(12, this.Hero.GetComponent<HealthUser>().Health.MaxHealth);
            Assert.Empty(EngineLoop.Exceptions);
        }

        [Fact]
        public void PatchesArePutOnTheBoardFromTheMenuOnlyAtThePatchMachine()
        {
            this.Start();
            this.Inventory.AddReward(this.HealthPatch);
            this.Inventory.AddReward(this.HealthPatch);
            this.Inventory.AddReward(this.BigPatch);
            // The inventory holds two HealthPatches and a BigPatch, so the list starts with three
            // items.
            PatchMenu menu = this.UsePatchMachine(out Interactable machine);
            ItemGridView list = menu.Get<ItemGridView>("patchesGrid");
            ItemGridView board = menu.Get<ItemGridView>("patchBoardGrid");
            Assert.True(menu.CanChangePatches);
            Assert.Equal(3, list.NumberOfItemsInSlots);
            // A submit on a list slot picks that patch up, and a submit on a board slot puts the
            // held patch down at that cell.
            Menus.Select(list, 2);
            Menus.Press(RInput.Action.Submit);
            Menus.Select(board, 4);
            Menus.Press(RInput.Action.Submit);
            Menus.Select(list, 0);
            Menus.Press(RInput.Action.Submit);
            // Cell 5 is covered by the BigPatch just put at 4, so nothing is placed and the
            // HealthPatch stays held until cell 0.
            Menus.Select(board, 5);
            Menus.Press(RInput.Action.Submit);
            Menus.Select(board, 0);
            Menus.Press(RInput.Action.Submit);

            // The two equipped patches leave the list, and the one HealthPatch gives 12 max
            // health.
            Assert.Equal(1, list.NumberOfItemsInSlots);
            Assert.Same(this.BigPatch, this.Hero.PatchBoard.EquippedPatches[4]);
            Assert.Same(this.HealthPatch, this.Hero.PatchBoard.EquippedPatches[0]);
            Assert.Equal(12, this.Hero.GetComponent<HealthUser>().Health.MaxHealth);
            // Cancel closes the menu; once the machine is available again, the save holds the
            // board by each patch's GUID.
            Menus.Press(RInput.Action.Cancel);
            RunUntil(() => machine.IsAvailable);
            Assert.Equal(this.HealthPatch.SaveableGUID, this.Save.SavedPatchBoardData.EquippedPatches[0]);

            // Opened from the in-game menu rather than the machine, the patch page cannot change
            // patches, and a submit on the board leaves it as it was.
            this.App.InGameMenuPrefab.ShowOnCamera(null, Player.Primary);
            Object.FindObjectOfType<InGameMenu>().ShowPage(InGameMenu.PageIndex.Patches);
            menu = OpenedPatchMenu();
            Assert.False(menu.CanChangePatches);
            Menus.Select(menu.Get<ItemGridView>("patchBoardGrid"), 0);
            Menus.Press(RInput.Action.Submit);
            Assert.Same(this.HealthPatch, this.Hero.PatchBoard.EquippedPatches[0]);
            Assert.Empty(EngineLoop.Exceptions);
        }

        [Fact]
        public void MatchingPatchesFuseOnTheBoardOnceTheMedicalBayAllowsIt()
        {
            Patch bigHealth = Objects.Asset<Patch>("BigMaxHealthPatch").Set("healthToAdd", 5);
            // Two HealthPatches fuse into bigHealth, which adds 5 health, at a cost of 30, taken
            // as Scrap below.
            this.HealthPatch.Set("patchWhenFused", bigHealth).Set("sparkliteCostToFuse", 30);
            this.Patches.Add(bigHealth);
            this.Start();
            this.Inventory.AddReward(this.HealthPatch);
            this.Inventory.AddReward(this.HealthPatch);
            this.Inventory.AddCurrencyAmount(new CurrencyAmount(this.Scrap, 40));
            this.Hero.PatchBoard.EquipPatch(this.HealthPatch, 0);
            PatchMenu menu = this.UsePatchMachine(out Interactable machine);
            ItemGridView board = menu.Get<ItemGridView>("patchBoardGrid");

            Menus.Select(menu.Get<ItemGridView>("patchesGrid"), 0);
            Menus.Press(RInput.Action.Submit);
            Menus.Select(board, 0);
            // Dropping the second HealthPatch onto the equipped one cannot fuse yet: the patch
            // stays held and no Scrap is spent.
            Menus.Press(RInput.Action.Submit);
            Assert.Same(this.HealthPatch, menu.Get<Patch>("pickedUpPatch"));
            Assert.Equal(40, this.Inventory.GetAmountOfCurrency(this.Scrap));

            // With the medical bay at level 2 the same submit fuses. 40 - 30 leaves 10 Scrap, both
            // HealthPatches become one bigHealth in the inventory and on cell 0, and max health is
            // 10 + 5 = 15.
            this.Save.TownUpgradeLevels[TownUpgrade.ID.MedicalBay] = 2;
            Menus.Press(RInput.Action.Submit);
            Assert.Null(menu.Get<Patch>("pickedUpPatch"));
            Assert.Equal(10, this.Inventory.GetAmountOfCurrency(this.Scrap));
            Assert.Equal(new[] { bigHealth }, this.Inventory.Patches);
            Assert.Same(bigHealth, this.Hero.PatchBoard.EquippedPatches[0]);
            Assert.Equal(15, this.Hero.GetComponent<HealthUser>().Health.MaxHealth);
            Assert.Empty(EngineLoop.Exceptions);
        }

        /// <summary>
        /// Places a patch machine, lets the hero's cheers end and uses the machine; gives its menu's patch page.
        /// </summary>
        private PatchMenu UsePatchMachine(out Interactable machine)
        {
            RunUntil(() => !this.Hero.WantsToHero.PlayEmote && !this.Hero.IsEmoting);
            machine = Object.Instantiate(Objects.Prefab("PatchMachine", go => go.AddComponent<PatchMachineInteractable>()
                .Set("dialogPrefab", this.App.InGameMenuPrefab).Set("isInGameMenu", true).Set("inGameMenuPage", InGameMenu.PageIndex.Patches))).GetComponent<Interactable>();
            EngineLoop.RunFrame();
            this.Hero.GetComponent<InteractableUser>().StartUsingInteractableWhenAble(machine);
            return OpenedPatchMenu();
        }

        private static PatchMenu OpenedPatchMenu()
        {
            // The menu opens over later frames, so this waits until one exists and has started
            // before returning it.
            RunUntil(() => Object.FindObjectOfType<PatchMenu>() != null && Object.FindObjectOfType<PatchMenu>().HasStarted);
            return Object.FindObjectOfType<PatchMenu>();
        }
    }
}
