using MelbeTiaGames.Sparklite.UI;
using UnityEngine;

/// <summary>
/// The title screen: waits for a press, whose controller becomes the primary player's (a player
/// already there opens it with submit), then opens the save game select menu and tells its
/// listeners which slot was picked.
/// </summary>
public class TitleScreenDialog : UIDialog
{
    [NotNull]
    [SerializeField]
    [Tooltip("The menu that picks the save slot to play.")]
    private SaveGameSelectMenu saveGameSelectMenu;

    [NotNull]
    [SerializeField]
    [Tooltip("The prompt to press a button, shown while the menu is closed.")]
    private GameObject pressButtonPrompt;

    private bool isMenuOpen;

    private bool hasPickedSlot;

    protected override void Initialize()
    {
        base.Initialize();

        this.saveGameSelectMenu.OnSaveSlotClicked += this.HandleSaveSlotClicked;
        this.saveGameSelectMenu.OnHidden += this.HandleSaveGameSelectMenuHidden;
    }

    private void Update()
    {
        if (this.isMenuOpen || this.hasPickedSlot)
        {
            return;
        }

        bool wasPressed = Player.Primary == null
            ? Player.CreateIfButtonPressed() != null
            : Player.Primary.Input.GetButtonDown(RewiredConsts.Action.UI_Submit);
        if (wasPressed)
        {
            this.isMenuOpen = true;
            this.pressButtonPrompt.SetActive(false);
            this.saveGameSelectMenu.Show();
        }
    }

    private void HandleSaveSlotClicked(int slotIndex)
    {
        if (this.hasPickedSlot)
        {
            return;
        }

        this.hasPickedSlot = true;
        this.NotificationListeners.SendMessageToAll(new Notify.NewGamePressed { SelectedIndex = slotIndex });
    }

    private void HandleSaveGameSelectMenuHidden(UIWidget menu)
    {
        this.isMenuOpen = false;
        this.pressButtonPrompt.SetActive(true);
    }

    /// <summary>
    /// Notifications the title screen sends to its listeners.
    /// </summary>
    public static class Notify
    {
        /// <summary>
        /// A save slot was picked: its game starts (a new one when the slot is empty).
        /// </summary>
        public struct NewGamePressed
        {
            /// <summary>
            /// The picked slot.
            /// </summary>
            public int SelectedIndex
            {
                get;
                set;
            }
        }
    }
}
