/*
 * Checks the invention machine and the wishing well, two interactables the hero uses through their
 * menus. Each test calls Start, gives the hero schematics or parts, instantiates the machine or
 * well and runs one frame. It then has the hero start using it and waits for its menu to appear,
 * selecting grid slots and pressing Submit through the Menus helper. The asserts check the
 * currencies spent, what moved between the inventory and the interactable, achievements and saved
 * state.
 */
using MelbeTiaGames.Host;
using MelbeTiaGames.Sparklite.UI;
using MelbeTiaGames.Tools.SaveGame;
using UnityEngine;
using Xunit;

namespace MelbeTiaGames.Tests.Economy
{
    public class InventingTests : EconomyTest
    {
        [Fact]
        public void SchematicInventedAtTheMachineSpendsItsCostAndGivesThePrototype()
        {
            this.Start();
            var crossbowPlans = Objects.Asset<Schematic>("CrossbowSchematic").Set("inventionData", this.Gun);
            // The gold card, the host's qualifying invention, takes the crossbow's costs; the crossbow costs more than the hero holds.
            var cardPlans = Objects.Asset<Schematic>("GoldCardSchematic").Set("inventionData", this.GoldCard.Set("inventCurrencyCost", this.Gun.InventCurrencyCost).Set("inventPartCost", this.Gun.InventPartCost).Set("prototypeCost", this.Gun.PrototypeCost));
            this.Gun.Set("inventCurrencyCost", new System.Collections.Generic.List<CurrencyAmount> { new CurrencyAmount(this.Shiny, 30) });
            ItemLibrary.Instance.Set("schematics", new[] { crossbowPlans, cardPlans });
            this.Inventory.AddReward(crossbowPlans);
            this.Inventory.AddReward(cardPlans);
            this.Inventory.AddCurrencyAmount(new CurrencyAmount(this.Shiny, 15));
            var machine = Object.Instantiate(Objects.Prefab("InventionMachine", go =>
                go.AddComponent<InventionMachineInteractable>().Set("itemSpriteRenderer", Objects.Add<SpriteRenderer>(go, "Item"))));
            // Set before the first frame runs; the last check reads workbench 1 back from the
            // save.
            machine.GetComponent<InventionMachineInteractable>().SaveGameWorkbenchIndex = 1;
            EngineLoop.RunFrame();
            var bench = machine.GetComponent<InventionMachineInteractable>();

            this.Hero.GetComponent<InteractableUser>().StartUsingInteractableWhenAble(bench);
            RunUntil(() => Object.FindObjectOfType<InventionSchematicsMenu>() != null);
            var menu = Object.FindObjectOfType<InventionSchematicsMenu>();
            ItemGridView grid = menu.Get<ItemGridView>("schematicsGrid");
            // The machine is not usable while the hero is using it.
            Assert.False(bench.IsUsable());
            // Slot 0 holds the crossbow plans, which the hero cannot afford: the invent button
            // stays hidden and Submit leaves the menu open.
            Menus.Select(grid, 0);
            Assert.False(menu.Get<RectTransform>("inventButton").gameObject.activeSelf);
            Menus.Press(RInput.Action.Submit);
            Assert.True(menu != null && menu.gameObject.activeInHierarchy);
            // Slot 1 holds the gold card plans, which the hero can afford: Submit invents the card
            // and closes the menu.
            Menus.Select(grid, 1);
            Assert.True(menu.Get<RectTransform>("inventButton").gameObject.activeSelf);
            Menus.Press(RInput.Action.Submit);
            RunUntil(() => menu == null);
            EngineLoop.RunFrame();

            Assert.Equal(Invention.Progress.Prototyped, this.Inventory.GetInventionProgress(this.GoldCard));
            // The hero had 15 shiny pieces and paid 10 for the card, so 5 remain.
            Assert.Equal(5, this.Inventory.GetAmountOfCurrency(this.Shiny));
            Assert.Equal(new[] { crossbowPlans }, this.Inventory.Schematics);
            Assert.Same(cardPlans, bench.AssignedReward);
            Assert.False(bench.IsUsable());
            // 10 matches the card's prototype cost in scrap, which it took from the crossbow.
            Assert.Equal(10, bench.InteractCost.Amount);
            Assert.True(this.Achievements.HasAwarded(this.InventOneAchievement));
            Assert.False(this.Hero.GetComponent<InteractableUser>().IsInteracting);
            // Saves and unloads slot 0, so the workbench reward is read back from the save rather
            // than from the running machine.
            SaveGameManager.Instance.SaveCurrentGame();
            SaveGameManager.Instance.UnloadGame(0);
            Assert.Same(cardPlans, this.Save.GetWorkbenchRewardAt(1));
            Assert.Empty(EngineLoop.Exceptions);
        }

        /// <summary>
        /// The selected schematic's cost shows again after the selection passed over an empty slot.
        /// </summary>
        [Fact]
        public void SchematicCostShowsAgainAfterAnEmptySlot()
        {
            this.Start();
            var crossbowPlans = Objects.Asset<Schematic>("CrossbowSchematic").Set("inventionData", this.Gun);
            this.Gun.Set("inventCurrencyCost", new System.Collections.Generic.List<CurrencyAmount> { new CurrencyAmount(this.Shiny, 30) });
            ItemLibrary.Instance.Set("schematics", new[] { crossbowPlans });
            this.Inventory.AddReward(crossbowPlans);
            var bench = Object.Instantiate(Objects.Prefab("InventionMachine", go =>
                go.AddComponent<InventionMachineInteractable>().Set("itemSpriteRenderer", Objects.Add<SpriteRenderer>(go, "Item")))).GetComponent<InventionMachineInteractable>();
            EngineLoop.RunFrame();

            this.Hero.GetComponent<InteractableUser>().StartUsingInteractableWhenAble(bench);
            RunUntil(() => Object.FindObjectOfType<InventionSchematicsMenu>() != null);
            var menu = Object.FindObjectOfType<InventionSchematicsMenu>();
            CurrencyView cost = menu.Get<CurrencyView>("currencyAmount");
            // Tells the cost view to show the shiny cost.
            cost.CurrencyCategory = this.Shiny;
            // Only one schematic exists, so slot 1 is empty and the cost view hides.
            Menus.Select(menu.Get<ItemGridView>("schematicsGrid"), 1);
            Assert.False(cost.gameObject.activeSelf);
            Menus.Select(menu.Get<ItemGridView>("schematicsGrid"), 0);
            Assert.True(cost.gameObject.activeSelf);
            Assert.Empty(EngineLoop.Exceptions);
        }

        [Fact]
        public void PartsGivenToTheWishingWellTurnIntoAGadgetFromTheSecondPart()
        {
            GadgetData mine = Objects.Asset<GadgetData>("MineDispenser");
            Part sparklitePart = Objects.Asset<Part>("SparklitePart").Set("partType", Part.PartTypes.Sparklite);
            this.Start();
            // Registers the mine dispenser as the gadget keyed MineDispenser in the library.
            ItemLibrary.Instance.Get<GadgetData.EnumKeyedListGadgetData>("gadgets")[GadgetID.MineDispenser] = mine;
            this.Inventory.AddReward(sparklitePart);
            this.Inventory.AddReward(this.Cog);
            this.Inventory.AddReward(this.Cog);
            var well = Object.Instantiate(Objects.Prefab("WishingWell", go =>
                go.AddComponent<WishingWellInteractable>()
                    .Set("outputNode", Objects.Add<Node>(go, "Output"))
                    .Set("steamFX", Objects.Prefab("Steam", fx => fx.AddComponent<Node>().gameObject.AddComponent<FX>()).GetComponent<FX>())
                    .Set("inventShakeTween", go.AddComponent<DG.Tweening.DOTweenAnimation>()))).GetComponent<WishingWellInteractable>();
            EngineLoop.RunFrame();

            // The grid lists only the cogs, not the sparklite part. It shows 2 cogs on the first
            // visit and 1 on the second, and each Submit puts one cog into the well.
            for (int contribution = 1; contribution <= 2; contribution++)
            {
                this.Hero.GetComponent<InteractableUser>().StartUsingInteractableWhenAble(well);
                RunUntil(() => Object.FindObjectOfType<PartsDialog>() != null);
                ItemGridView grid = Object.FindObjectOfType<PartsDialog>().Get<ItemGridView>("partsGrid");
                Assert.Equal(3 - contribution, grid.NumberOfItemsInSlots);
                Assert.Same(this.Cog, Menus.Select(grid, 0).Reward);
                Menus.Press(RInput.Action.Submit);
                Assert.Equal(contribution, well.PartCountInWell);
                RunUntil(() => well.IsAvailable);
            }

            // The second cog turned the well's two parts into the mine dispenser and emptied the
            // well back to 0; the sparklite part stays with the hero.
            Assert.Equal(0, well.PartCountInWell);
            Assert.Equal(new[] { mine }, this.Inventory.GadgetDatas);
            Assert.Equal(new[] { sparklitePart }, this.Inventory.Parts);
            Assert.Empty(EngineLoop.Exceptions);
        }
    }
}
