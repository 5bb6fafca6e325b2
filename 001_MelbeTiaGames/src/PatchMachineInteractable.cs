/*
 * Opens its UI dialog through the base class. When the opened page is a PatchMenu, it allows
 * patches to be changed there.
 */
using UnityEngine;
using MelbeTiaGames.Sparklite.UI;
using MelbeTiaGames.StateMachine;

public class PatchMachineInteractable : UIDialogInteractable
{
    private static MessageDispatcher<PatchMachineInteractable> dispatcher = new MessageDispatcher<PatchMachineInteractable>();

    public override void SendMsg<T>(T msg)
    {
        // The static dispatcher routes messages to the private Handle methods. Messages with no
        // matching handler fall back to the base class.
        if (!dispatcher.Dispatch(this, msg)) {
            base.SendMsg(msg);
        }
    }

    protected override void OnEnterUseInteractable()
    {
        base.OnEnterUseInteractable();
    }

    protected override void OnExitUseInteractable()
    {
        base.OnExitUseInteractable();
    }

    private void Handle(InGameMenu.Notify.PageOpened msg)
    {
        this.HandlePageOpened(msg.Page);
    }

    private void HandlePageOpened(UIWidget page)
    {
        var patchMenu = page as PatchMenu;
        if (patchMenu != null)
        {
            patchMenu.CanChangePatches = true;
        }
    }
}
