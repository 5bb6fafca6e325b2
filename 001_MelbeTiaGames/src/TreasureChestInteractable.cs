/*
 * Opens a TreasureChest component on use and, when the chest holds a reward, gives it to the user
 * after a 0.6-second timer. With no reward, the use is instant. Timer messages reach Handle
 * through a static MessageDispatcher that all instances share, and the reward step ends the use
 * with StopUsing.
 */
using MelbeTiaGames.StateMachine;
using MelbeTiaGames.Tools;
using UnityEngine;

[RequireComponent(typeof(TreasureChest))]
public class TreasureChestInteractable : Interactable
{
    private static class TimerIDs
    {
        public const string GiveItem = "GiveItem";
    }

    /// <summary>
    /// Dispatch returns false for message types it does not route, and SendMsg then passes those to
    /// the base class.
    /// </summary>
    private static MessageDispatcher<TreasureChestInteractable> dispatcher = new MelbeTiaGames.StateMachine.MessageDispatcher<TreasureChestInteractable>();

    private TreasureChest treasureChest;

    #region Interactable Overrides
    protected override bool IsInstantUse
    {
        get
        {
            return !this.TreasureChest.HasReward;
        }
    }
    #endregion

    /// <summary>
    /// Cached lazily. RequireComponent ensures that a TreasureChest is present to be found.
    /// </summary>
    private TreasureChest TreasureChest
    {
        get
        {
            if (this.treasureChest == null)
            {
                this.treasureChest = this.GetExpectedComponent<TreasureChest>();
            }

            return this.treasureChest;
        }
    }

    public override bool IsUsable()
    {
        return !this.TreasureChest.IsOpen;
    }

    public override void SendMsg<T>(T msg)
    {
        if (!dispatcher.Dispatch(this, msg))
        {
            base.SendMsg(msg);
        }
    }

    private void Handle(CommonMessages.TimerCompleted timerCompleted)
    {
        // The base class sees the timer message first. Only the GiveItem timer then hands out the
        // reward.
        base.SendMsg(timerCompleted);

        if (timerCompleted.TimerId == TimerIDs.GiveItem)
        {
            InventoryUser inventoryUser = this.CurrentUser.GetComponent<InventoryUser>();
            this.TreasureChest.GiveRewardToInventoryUser(inventoryUser);
            // With a reward present the use is not instant, so it is ended explicitly here once
            // the item has been given.
            this.StopUsing();
        }
    }

    protected override void OnEnterUseInteractable()
    {
        base.OnEnterUseInteractable();
        this.TreasureChest.SendMsg(new TreasureChest.Messages.Open());
        if (this.TreasureChest.HasReward)
        {
            // A timer is started only when there is a reward. Otherwise IsInstantUse is already
            // true.
            Timers.StartTimer(TimerIDs.GiveItem, 0.6f);
        }
    }
}
