using MelbeTiaGames.Host;
using MelbeTiaGames.Sparklite.UI;
using MelbeTiaGames.Tests.Economy;
using UnityEngine;
using Xunit;

namespace MelbeTiaGames.Tests.Menus
{
    /// <summary>
    /// Job 37: the in-game menu the hero's buttons open on its inventory, world map and patch pages.
    /// </summary>
    public class InGameMenuTests : EconomyTest
    {
        /// <summary>
        /// The inventory button opens the menu on the inventory page, the page buttons turn the pages (the patch
        /// page also shows the description panel), the world map button goes to the map and closes the menu when
        /// pressed there; the menu button reopens the page last seen and Cancel closes it.
        /// </summary>
        [Fact]
        public void TheMenuButtonsOpenTurnAndCloseThePages()
        {
            this.Start();
            Screens.Press(RewiredConsts.Action.Misc_InventoryScene);
            InGameMenu menu = Object.FindObjectOfType<InGameMenu>();
            Assert.Equal("Inventory", Title(menu));
            Assert.False(menu.Get<UIWidget>("descriptionPanel").IsShown);

            Screens.Press(29);
            Screens.Press(29);
            Assert.Equal("Patches", Title(menu));
            Assert.True(menu.Get<UIWidget>("descriptionPanel").IsShown);
            Assert.False(menu.Get<InGameMenuPage[]>("pages")[0].IsShown);
            Screens.Press(29);
            Assert.Equal("Patches", Title(menu));
            Screens.Press(RewiredConsts.Action.Misc_WorldMapScene);
            Assert.Equal("WorldMap", Title(menu));
            Screens.Press(RewiredConsts.Action.Misc_WorldMapScene);
            Screens.Wait(0.5f);
            Assert.True(menu == null);

            Screens.Press(RewiredConsts.Action.Menu_InGameMenu);
            menu = Object.FindObjectOfType<InGameMenu>();
            Assert.Equal("WorldMap", Title(menu));
            Screens.Press(RewiredConsts.Action.UI_Cancel);
            Screens.Wait(0.5f);
            Assert.True(menu == null);
            Assert.Empty(EngineLoop.Exceptions);
        }

        /// <summary>
        /// Of the pages shown side by side, only the current one takes pointer clicks, as it alone is interactable.
        /// </summary>
        [Fact]
        public void OnlyTheCurrentPageTakesPointerClicks()
        {
            this.Start();
            Screens.Press(RewiredConsts.Action.Misc_InventoryScene);
            Screens.Press(29);
            InGameMenuPage[] pages = Object.FindObjectOfType<InGameMenu>().Get<InGameMenuPage[]>("pages");
            Assert.Same(Assert.Single(pages, p => p.Interactable), Assert.Single(pages, p => p.CanvasGroup.blocksRaycasts));
            Assert.Empty(EngineLoop.Exceptions);
        }

        private static string Title(InGameMenu menu)
        {
            return menu.Get<PatternedText>("titleText").GameString.name;
        }
    }
}
