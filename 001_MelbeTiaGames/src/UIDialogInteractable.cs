/*
 * Shows a UIDialog prefab while the interactable is in use, and can also open a chosen InGameMenu
 * page. On use, the dialog is shown on the game camera for the using player, and this object
 * registers as its notification listener. The dialog's Closed notification arrives through SendMsg
 * and the static dispatcher, then Handle, which calls StopUsing. The exit step unregisters the
 * listener and clears the stored dialog.
 */
using UnityEngine;

using MelbeTiaGames.StateMachine;
using MelbeTiaGames.Sparklite.UI;
using Com.LuisPedroFonseca.ProCamera2D;
using MelbeTiaGames.Tools;

public class UIDialogInteractable : Interactable
{
    private static MessageDispatcher<UIDialogInteractable> dispatcher = new MessageDispatcher<UIDialogInteractable>();

    [Header("UIDialogInteractable")]
    [SerializeField]
    [Tooltip("The UI Dialog prefab to show.")]
    private UIDialog dialogPrefab;

    [SerializeField]
    [Tooltip("If set, allows a specific page of the InGameMenu to be shown.")]
    private bool isInGameMenu;

    [SerializeField]
    [ConditionalShow("isInGameMenu")]
    [Tooltip("Which page of the InGameMenu to show.")]
    private InGameMenu.PageIndex inGameMenuPage;

    /// <summary>
    /// Cleared on exit. IsUsable returns false while it is true.
    /// </summary>
    private bool isInUse;
    /// <summary>
    /// The dialog instance shown for the current use. It is null between uses.
    /// </summary>
    private UIDialog shownDialog;

    #region Interactable Overrides
    protected override bool IsInstantUse
    {
        get
        {
            return false;
        }
    }
    #endregion

    public override bool IsUsable()
    {
        return !this.isInUse;
    }

    public override void SendMsg<T>(T msg)
    {
        if (!dispatcher.Dispatch(this, msg))
        {
            base.SendMsg(msg);
        }
    }

    private void Handle(UIDialog.Notify.Closed closed)
    {
        this.HandleDialogClosed();
    }

    public override bool IsUserEligible(InteractableUser user)
    {
        // Accepts every user and skips the base eligibility check.
        return true;
    }

    protected override void Initialize()
    {
        base.Initialize();
    }

    protected override void OnEnterUseInteractable()
    {
        base.OnEnterUseInteractable();

        this.shownDialog = (UIDialog)this.dialogPrefab.ShowOnCamera(
                                                        ProCamera2D.Instance.GameCamera,
                                                        Player.FromGameObject(this.CurrentUser.gameObject));

        // Without this registration, the Closed notification would not reach this object and the
        // use would never end.
        this.shownDialog.NotificationListeners.AddListener(this);

        if (this.isInGameMenu)
        {
            InGameMenu inGameMenu = this.shownDialog as InGameMenu;
            if (inGameMenu == null)
            {
                Debug.LogError("Ingame menu was not found, but isInGameMenu was set");
                // The dialog stays shown and the listener stays registered. Only the page
                // selection is skipped.
                return;
            }

            // The cast above succeeds only when the prefab's instance is an InGameMenu.
            inGameMenu.ShowPage(this.inGameMenuPage);
        }
    }

    protected override void OnExitUseInteractable()
    {
        // Shown dialog could be null if the player destroyed the dialog.
        if (this.shownDialog != null)
        {
            this.shownDialog.NotificationListeners.RemoveListener(this);
        }

        base.OnExitUseInteractable();
        this.isInUse = false;
        this.shownDialog = null;
    }

    /// <summary>
    /// This is the path from a closed dialog back to ending the use.
    /// </summary>
    private void HandleDialogClosed()
    {
        this.StopUsing();
    }
}
