/*
 * Reacts to the player's inventory notifications. A scrap payment plays a sound. A new invention
 * reward is checked against the all-inventions and Monty gold card achievements. A gain of the
 * qualifying currency raises a stat and a per-run total kept in the save data. Incoming messages
 * go first to a static dispatcher, and only messages it reports as unhandled fall through to the
 * base class, so the handlers forward to the base themselves where it should still see them.
 */
using MelbeTiaGames.StateMachine;
using MelbeTiaGames.Tools;
using UnityEngine;

public class InventoryPlayerUser : InventoryUser
{
    /// <summary>
    /// Shared by every instance because it is static; each dispatch passes the receiving instance
    /// along with the message.
    /// </summary>
    private static MessageDispatcher<InventoryPlayerUser> dispatcher = new MessageDispatcher<InventoryPlayerUser>();

    [Header("Player Inventory User")]
    [SerializeField]
    [Tooltip("SoundEffect to play when Scrap is paid.")]
    private SoundEffect scrapPaySFX;

    public override void SendMsg<T>(T msg)
    {
        bool handled = dispatcher.Dispatch(this, msg);
        // When the dispatcher reports the message as handled, the base class does not receive it
        // from here.
        if (!handled)
        {
            base.SendMsg(msg);
        }
    }

    private void Handle(Inventory.Notify.CurrencyRemoved msg)
    {
        // Play the SFX for the scrap pay.
        if (msg.CurrencyAmount.Currency == Singleton<ItemLibrary>.Instance.Currencies.Scrap)
        {
            // The sound is optional; with no SFX assigned, the payment is only forwarded.
            if (scrapPaySFX != null)
            {
                Singleton<SoundManager>.Instance.PlaySound2D(scrapPaySFX);
            }
        }

        base.SendMsg(msg);
    }

    private void Handle(Inventory.Notify.RewardAdded msg)
    {
        // Only rewards that are InventionData are checked. The gold card check also needs the
        // reward to be Gear, since the as-cast yields null otherwise.
        if (msg.Reward is InventionData)
        {
            this.TryAwardAllInventionsAchievement();

            // Try to award Monty gold card achievement.
            var gear = msg.Reward as Gear;
            if (gear != null)
            {
                this.TryAwardMontyGoldCardAchievement(gear);
            }
        }

        base.SendMsg(msg);
    }

    private void Handle(Inventory.Notify.CurrencyAdded msg)
    {
        // Unlike the other handlers, this one does not forward the message to the base class.
        this.IncrementCurrencyAchievementStats(msg.CurrencyAmount);
    }

    private void TryAwardAllInventionsAchievement()
    {
        var inventionAchievementData = Singleton<ApplicationManager>.Instance.GlobalAchievementData.InventionAchievementData;

        var inventOneOfEveryInventionAchievement = inventionAchievementData.InventAllInventionsAchievement;
        // Once the achievement is awarded, the inventory scan is skipped. With an empty
        // QualifyingInventions array the loop does nothing and the achievement is awarded at once.
        if (!Player.Primary.User.Achievements.HasAwarded(inventOneOfEveryInventionAchievement))
        {
            var inventions = inventionAchievementData.QualifyingInventions;
            for (int i = 0; i < inventions.Length; i++)
            {
                if (!this.Inventory.HasReward(inventions[i]))
                {
                    // Not all inventions were found, so break out.
                    return;
                }
            }

            Player.Primary.User.Achievements.Award(inventOneOfEveryInventionAchievement);
        }
    }

    private void IncrementCurrencyAchievementStats(CurrencyAmount currencyAmount)
    {
        var currencyCollectionAchievementData = Singleton<ApplicationManager>.Instance.GlobalAchievementData.CurrencyCollectionAchievementData;
        // Only positive amounts of the qualifying currency count; zero or negative amounts leave
        // the stat and the run total unchanged.
        if (currencyAmount.Currency == currencyCollectionAchievementData.QualifyingSparkliteCurrency && currencyAmount.Amount > 0)
        {
            var sparkliteStat = currencyCollectionAchievementData.CollectSparkliteStat;
            Player.Primary.User.Achievements.IncrementStat(sparkliteStat, currencyAmount.Amount);

            // Now track the amount of scrap we've accumulated this run and award achievements.
            // For tracking scrap this run, we increment the SaveGameData so that the amount earned
            // is saved if the player quits out.
            var saveGameData = Singleton<ApplicationManager>.Instance.CurrentSaveGameData;
            saveGameData.ScrapAcquiredThisRun += currencyAmount.Amount;
            // Example: with a threshold of 1000 and 950 already saved this run, gaining 60 makes
            // the total 1010 and awards the achievement.
            this.TryAwardGetALotOfScrapInRunAchievement(saveGameData.ScrapAcquiredThisRun);
        }
    }

    private void TryAwardMontyGoldCardAchievement(Gear gear)
    {
        var montyAchievementData = Singleton<ApplicationManager>.Instance.GlobalAchievementData.MontyAchievementData;
        if (gear == montyAchievementData.QualifyingGoldCardGear)
        {
            Player.Primary.User.Achievements.Award(montyAchievementData.GoldCardAchievement);
        }
    }
        
    private void TryAwardGetALotOfScrapInRunAchievement(int currentScrapThisRun)
    {
        var currencyCollectionAchievementData = Singleton<ApplicationManager>.Instance.GlobalAchievementData.CurrencyCollectionAchievementData;
        var getALotOfScrapAchievement = currencyCollectionAchievementData.GetALotOfScrapInRunAchievement;
        if (!Player.Primary.User.Achievements.HasAwarded(getALotOfScrapAchievement))
        {
            int threshold = currencyCollectionAchievementData.GetALotOfScrapInRunAchievementThreshold;
            if (currentScrapThisRun >= threshold)
            {
                Player.Primary.User.Achievements.Award(getALotOfScrapAchievement);
            }
        }
    }
}
