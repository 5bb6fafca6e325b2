/*
 * Runs a paged pause menu whose pages sit side by side in a horizontal layout. Showing a page
 * slides the content strip left by the width of the pages before it, shows that page and its
 * immediate neighbours, and lets only the selected one take input. The last opened page is kept in
 * a static field, so it outlasts any one menu and is what OpenMostRecentPage reopens. Page changes
 * arrive through the pagination control's OnPageChanged event and through Update's button
 * handling, which also closes the menu. Leaving a page sends PageClosed and clears focus, and
 * entering one focuses it and sends PageOpened to notification listeners.
 */
namespace MelbeTiaGames.Sparklite.UI
{
    using DG.Tweening;
    using MelbeTiaGames.Tools;
    using UnityEngine;
    using UnityEngine.EventSystems;
    using UnityEngine.UI;

    public class InGameMenu : UIDialog
    {
        [Header("In-Game Menu")]
        [SerializeField]
        [NotNull]
        private PatternedText titleText;

        [SerializeField]
        [NotNull]
        private PaginationView pagination;

        [SerializeField]
        [NotNull]
        private RectTransform content;

        [SerializeField]
        [NotNull]
        private UIWidget descriptionPanel;

        [SerializeField]
        [NotNull]
        private InGameMenuPage[] pages;

        [SerializeField]
        [NotNull]
        private GameStringInfo[] pageTitles;

        [SerializeField]
        [NotNull]
        private HorizontalLayoutGroup menuPanelsLayoutGroup;

        /// <summary>
        /// Static, so it is shared by every InGameMenu and defaults to Inventory (0). Hide and
        /// ShowPage use it as an index into pages, so it must stay below pages.Length.
        /// </summary>
        private static PageIndex lastOpenedPage;

        public void OpenMostRecentPage()
        {
            this.ShowPage(lastOpenedPage);
        }

        public void ShowPage(PageIndex page)
        {
            var pageIndex = (int)page;
            this.ShowPage(pageIndex);
        }

        /// <summary>
        /// Returns the base class's hide sequence unchanged after the current page has been closed.
        /// </summary>
        public override Sequence Hide()
        {
            // Clear the effects that section may have added here
            var page = this.pages[(int)InGameMenu.lastOpenedPage];
            this.HandlePageClosed(page);
            return base.Hide();
        }

        /// <summary>
        /// Switching to a different page closes the old one first. Re-showing the same page skips
        /// the close but still refocuses the page and sends PageOpened.
        /// </summary>
        private void ShowPage(int pageIndex)
        {
            bool isSameAsLastPage = ((int)lastOpenedPage == pageIndex);
            if (!isSameAsLastPage)
            {
                var page = this.pages[(int)lastOpenedPage];
                this.HandlePageClosed(page);
            }

            this.titleText.GameString = this.pageTitles[pageIndex];
            this.pagination.CurrentPage = pageIndex;

            // Pages within one index of the target are shown, so the neighbours are already
            // visible while the strip slides. Example: with three pages, target 1 shows 0, 1 and
            // 2, while target 0 shows 0 and 1 and hides 2. Only the target page is interactable
            // and receives raycasts.
            for (int i = 0; i < this.pages.Length; ++i)
            {
                if (Mathf.Abs(i - pageIndex) <= 1)
                {
                    this.pages[i].Show();
                }
                else
                {
                    this.pages[i].Hide();
                }

                this.pages[i].Interactable = i == pageIndex;
                this.pages[i].Raycastable = i == pageIndex;
            }

            // Some sections don't want the box behind it, so toggle as necessary
            if (pageIndex == 1 || pageIndex == 0)
            {
                this.descriptionPanel.Hide();
            }
            else
            {
                this.descriptionPanel.Show();
            }

            // Re-showing the same page jumps with zero duration. SetUpdate(true) runs the slide on
            // unscaled time, so it still moves while the game's time scale is 0.
            float time = isSameAsLastPage ? 0.0f : this.TransitionTime;
            this.content.DOAnchorPosX(-this.GetWidthOfPriorPages(pageIndex), time).SetUpdate(true);

            InGameMenu.lastOpenedPage = (PageIndex)this.pagination.CurrentPage;
            this.HandlePageOpened(this.pages[(int)lastOpenedPage]);
        }

        /// <summary>
        /// Reveals the fog of war of the world map for all explored rooms. This is a DebugSection function,
        /// so it might not work on a non-debug build
        /// </summary>
        public void RevealWorldMap()
        {
            // Index 1 is the WorldMap entry of PageIndex.
            var worldMapPage = this.pages[1] as WorldmapMenu;
            worldMapPage.SetDisplayMode(WorldmapMenu.DisplayMode.RevealingMap);
        }

        /// <summary>
        /// Registers ShowPage(int) as the pagination listener, so every page change the pagination
        /// reports goes through the same close-and-open path.
        /// </summary>
        protected override void LateInitialize()
        {
            base.LateInitialize();

            this.pagination.Show();
            this.pagination.OnPageChanged.AddListener(this.ShowPage);
        }

        /// <summary>
        /// The pause, cancel and menu buttons first let the current page consume the press. Only
        /// when HandleCancelPressed returns false does the menu close, and the early return then
        /// skips the shortcut checks for that frame. The inventory and world-map buttons toggle:
        /// pressing the button for the page already shown closes the menu, and otherwise the
        /// pagination switches to that page.
        /// </summary>
        private void Update()
        {
            if (this.ControllingPlayer.Input.GetButtonDown(RewiredConsts.Action.Misc_PauseScene) ||
                this.ControllingPlayer.Input.GetButtonDown(RewiredConsts.Action.UI_Cancel) ||
                this.ControllingPlayer.Input.GetButtonDown(RewiredConsts.Action.Menu_InGameMenu))
            {
                if (this.pages[(int)lastOpenedPage].HandleCancelPressed() == false)
                {
                    this.Hide();
                    return;
                }
            }

            if (this.ControllingPlayer.Input.GetButtonDown(RewiredConsts.Action.Misc_InventoryScene))
            {
                if (this.pagination.CurrentPage == 0)
                {
                    this.Hide();
                }
                else
                {
                    this.pagination.CurrentPage = 0;
                }
            }
            else if (this.ControllingPlayer.Input.GetButtonDown(RewiredConsts.Action.Misc_WorldMapScene))
            {
                if (this.pagination.CurrentPage == 1)
                {
                    this.Hide();
                }
                else
                {
                    this.pagination.CurrentPage = 1;
                }
            }
        }

        /// <summary>
        /// Sums the widths of the earlier pages, one spacing per gap and the layout's left padding.
        /// Example: pages 600 and 800 wide, spacing 20 and padding 10 at pageIndex 2 give 600 + 800
        /// + 40 + 10 = 1450, so content slides to x = -1450. At pageIndex 0 only the padding
        /// remains.
        /// </summary>
        private float GetWidthOfPriorPages(int pageIndex)
        {
            float widthOfPriorPages = 0.0f;
            for (int i = 0; i < pageIndex; ++i)
            {
                widthOfPriorPages += this.pages[i].RectTransform.sizeDelta.x;
            }

            widthOfPriorPages += (this.menuPanelsLayoutGroup.spacing * pageIndex);

            // Account for the start of the first panel, unfortunately internally the padding is integers (or else I could just add it to the anchoredPosition
            widthOfPriorPages += this.menuPanelsLayoutGroup.padding.left;

            return widthOfPriorPages;
        }

        /// <summary>
        /// The page's initial element is focused before listeners hear that the page opened.
        /// </summary>
        private void HandlePageOpened(InGameMenuPage page)
        {
            page.FocusInitialElement();
            this.NotificationListeners.SendMessageToAll<Notify.PageOpened>(new Notify.PageOpened() { Page = page });
        }

        /// <summary>
        /// Listeners are notified first; then the EventSystem selection and the page's focused
        /// elements are cleared, so no control on the closed page stays selected.
        /// </summary>
        private void HandlePageClosed(InGameMenuPage page)
        {
            this.NotificationListeners.SendMessageToAll<Notify.PageClosed>(new Notify.PageClosed() { Page = page });

            EventSystem.current.SetSelectedGameObject(null);
            page.UnfocusAllElements();
        }

        /// <summary>
        /// Message payloads sent through NotificationListeners; each one carries only the page that
        /// opened or closed.
        /// </summary>
        public static class Notify
        {
            public struct PageOpened
            {
                public InGameMenuPage Page
                {
                    get;
                    set;
                }
            }

            public struct PageClosed
            {
                public InGameMenuPage Page
                {
                    get;
                    set;
                }
            }
        }

        /// <summary>
        /// The values double as indices into pages and pageTitles, so their order must match those
        /// arrays.
        /// </summary>
        public enum PageIndex
        {
            Inventory = 0,
            WorldMap = 1,
            Patches = 2
        }
    }

}
