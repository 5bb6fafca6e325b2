/*
 * Keeps a player's collected items in separate lists by kind and tells registered listeners about
 * each change through the Notify message structs. AddReward and RemoveReward look at the runtime
 * type of a Reward and pass it to a per-kind helper, and each helper sends a RewardAdded or
 * RewardRemoved message after it changes its list. ExportToInventorySaveData turns every held item
 * into SaveableGUIDs (plus progress or charges), and InitFromInventorySaveData rebuilds the lists
 * from those GUIDs through ItemLibrary. Gear queries count only inventions at Prototyped or
 * Invented progress, and BreakAllBreakableItems lowers or removes items by their BreaksOnDeath
 * flag and their progress.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using MelbeTiaGames.Tools;

/// <summary>
/// Unity serializes the private lists below because each one is marked SerializeField;
/// notificationListeners has no such attribute, so Unity's serializer does not store it.
/// </summary>
[System.Serializable]
public class Inventory : INotificationSender 
{
    /// <summary>
    /// Tags the kind of reward in RewardAdded and RewardRemoved messages so listeners need not
    /// inspect the Reward's type. Currency is also used for CurrencyAmountReward, and Widget
    /// messages carry the WidgetData rather than the Widget instance.
    /// </summary>
    public enum RewardType
    {
        Gun,
        Gadget,
        Gear,
        Part,
        DungeonKey,
        Currency,
        Widget,
        Schematic,
        ItemUpgrade,
        Patch,
        GenericReward
    }

    /// <summary>
    /// Message payloads passed to NotificationListeners.SendMessageToAll.
    /// </summary>
    public static class Notify
    {
        /// <summary>
        /// Carries the amount that was asked to be added, not the new balance.
        /// </summary>
        public struct CurrencyAdded
        {
            public CurrencyAmount CurrencyAmount;
        }

        /// <summary>
        /// Carries the amount actually taken off, which RemoveCurrencyAmount clamps to the held
        /// balance.
        /// </summary>
        public struct CurrencyRemoved
        {
            public CurrencyAmount CurrencyAmount;
        }

        public struct RewardAdded
        {
            public Reward Reward;
            public RewardType TypeOfReward;
        }

        public struct RewardRemoved
        {
            public Reward Reward;
            public RewardType TypeOfReward;
        }

        /// <summary>
        /// Sent by ConsumeWidget when the charge is kept instead of used.
        /// </summary>
        public struct WidgetRecycled
        {
            public Widget RecycledWidget;
        }
    }

	[SerializeField][Tooltip("")]
    private List<CurrencyAmount> currencies;
    [SerializeField][Tooltip("")]
	private List<Invention> gearInventions;
    [SerializeField][Tooltip("")]
    private List<Invention> gunInventions;
    [SerializeField][Tooltip("")]
    private List<Invention> gadgetInventions;
    [SerializeField][Tooltip("")]
    private List<Part> parts;
    [SerializeField][Tooltip("")]
    private List<Widget> widgets;
    [SerializeField][Tooltip("")]
    private List<Schematic> schematics;
    [SerializeField][Tooltip("")]
    private List<DungeonKey> dungeonKeys;
    [SerializeField][Tooltip("")]
    private List<ItemUpgrade> itemUpgrades;
    [SerializeField][Tooltip("")]
    private List<Patch> patches;
    [SerializeField][Tooltip("")]
    private List<GenericReward> genericRewards;

    /// <summary>
    /// Initialize replaces this object, and InitFromInventorySaveData restores the old one
    /// afterwards so subscribers stay attached after a reload.
    /// </summary>
    private NotificationListeners notificationListeners;

    public Inventory()
    {
        // Creates the lists at once, so the getters and Add methods never meet a null list on a
        // new inventory.
        this.Initialize();
    }

    public NotificationListeners NotificationListeners
    {
        get { return this.notificationListeners; }
    }

    public GunData[] GunDatas
    {
        get
        {
            // Builds a new array on each call. BreakAllPrototypeInventions relies on this when it
            // removes guns from gunInventions while looping over this array.
            return this.gunInventions.Select(i => (GunData)i.InventionData).ToArray();
        }
    }

    public GadgetData[] GadgetDatas
    {
        get { return this.gadgetInventions.Select(i => (GadgetData)i.InventionData).ToArray(); }
    }

    public Gear[] Gear
    {
        // Includes gear at every progress level. UsableGear is the filtered view.
        get{ return this.gearInventions.Select(i => (Gear)i.InventionData).ToArray(); }
    }

    public Part[] Parts
    {
        get{ return this.parts.ToArray(); }
    }

    public Widget[] Widgets
    {
        get{ return this.widgets.ToArray(); }
    }

    public Schematic[] Schematics
    {
        get{ return this.schematics.ToArray(); }
    }

    public DungeonKey[] DungeonKeys
    {
        get{ return this.dungeonKeys.ToArray(); }
    }

    public ItemUpgrade[] ItemUpgrades
    {
        get{ return this.itemUpgrades.ToArray(); }
    }

    public Patch[] Patches
    {
        get{ return this.patches.ToArray(); }
    }

    /// <summary>
    /// Only gear at Prototyped or Invented progress. Gear lowered to Schematic by
    /// BreakAllPrototypeInventions drops out of every gear query that uses this.
    /// </summary>
    private Gear[] UsableGear
    {
        get{ return this.GetUsableInvention<Gear>(this.gearInventions); }
    }

	/// <summary>
	/// Replaces the whole contents with the saved data. No Add helper is called, so no RewardAdded
	/// or CurrencyAdded messages are sent, and currency totals in the save game are not changed.
	/// </summary>
	public void InitFromInventorySaveData(InventorySaveData inventorySaveData)
    {
        // Initialize also creates a new listener set, so the current one is held here and put back
        // to keep subscribers.
        NotificationListeners tempNotificationListeners = this.notificationListeners;
        this.Initialize();
        this.notificationListeners = tempNotificationListeners;

        // Each GUID is turned back into its asset through ItemLibrary. Inventions keep their saved
        // progress, and widgets keep their saved charge count rather than the widget's initial
        // uses.
        this.currencies.AddRange(inventorySaveData.CurrencyDatas.Select(
            c => new CurrencyAmount(ItemLibrary.Instance.GetRewardFromGUID<Currency>(c.CurrencyGUID), c.Amount)));
        this.gearInventions.AddRange(inventorySaveData.GearInventionDatas.Select(
            i => new Invention(
                ItemLibrary.Instance.GetRewardFromGUID<Gear>(i.InventionDataGUID),
                i.InventionProgress)));

        this.gunInventions.AddRange(inventorySaveData.GunInventionDatas.Select(
            i => new Invention(
                ItemLibrary.Instance.GetRewardFromGUID<GunData>(i.InventionDataGUID),
                i.InventionProgress)));

        this.gadgetInventions.AddRange(inventorySaveData.GadgetInventionDatas.Select(
            i => new Invention(
                ItemLibrary.Instance.GetRewardFromGUID<GadgetData>(i.InventionDataGUID),
                i.InventionProgress)));

        this.parts.AddRange(inventorySaveData.Parts.Select(
            p => ItemLibrary.Instance.GetRewardFromGUID<Part>(p)));

        this.widgets.AddRange(inventorySaveData.WidgetDatas.Select(
            w => new Widget(ItemLibrary.Instance.GetRewardFromGUID<WidgetData>(w.WidgetDataGUID), w.NumCharges)));

        this.schematics.AddRange(inventorySaveData.Schematics.Select(
            s => ItemLibrary.Instance.GetRewardFromGUID<Schematic>(s)));

        this.dungeonKeys.AddRange(inventorySaveData.DungeonKeys.Select(
            d => ItemLibrary.Instance.GetRewardFromGUID<DungeonKey>(d)));

        this.itemUpgrades.AddRange(inventorySaveData.ItemUpgrades.Select(
            i => ItemLibrary.Instance.GetRewardFromGUID<ItemUpgrade>(i)));

        this.patches.AddRange(inventorySaveData.Patches.Select(
            i => ItemLibrary.Instance.GetRewardFromGUID<Patch>(i)));

        this.genericRewards.AddRange(inventorySaveData.GenericRewards.Select(
            i => ItemLibrary.Instance.GetRewardFromGUID<GenericReward>(i)));

        // Drops every entry whose asset came back null, so GUIDs the library cannot resolve are
        // removed from the loaded inventory instead of staying as empty entries.
        this.currencies.RemoveAll(c => c.Currency == null);
        this.gearInventions.RemoveAll(i => i.InventionData == null);
        this.gunInventions.RemoveAll(i => i.InventionData == null);
        this.gadgetInventions.RemoveAll(i => i.InventionData == null);
        this.parts.RemoveAll(p => p == null);
        this.widgets.RemoveAll(w => w.Data == null);
        this.schematics.RemoveAll(s => s == null);
        this.dungeonKeys.RemoveAll(d => d == null);
        this.itemUpgrades.RemoveAll(i => i == null);
        this.patches.RemoveAll(p => p == null);
        this.genericRewards.RemoveAll(g => g == null);
    }

    /// <summary>
    /// Builds the inverse of InitFromInventorySaveData: assets become SaveableGUIDs, inventions
    /// keep their current progress, and widgets are written through SavedWidget. Item upgrades and
    /// generic rewards are saved as well, although the public getters here expose only some of the
    /// lists.
    /// </summary>
    public InventorySaveData ExportToInventorySaveData()
    {
        var inventorySaveData = new InventorySaveData();
        inventorySaveData.CurrencyDatas.AddRange(this.currencies.Select(c => 
            new SaveGameData.SavedCurrencyAmount(c.Currency.SaveableGUID, c.Amount)));

        inventorySaveData.GearInventionDatas.AddRange(this.gearInventions.Select(
            i => new InventorySaveData.SavedInventionData(
                i.InventionData.SaveableGUID,
                i.CurrentProgress)));

        inventorySaveData.GunInventionDatas.AddRange(this.gunInventions.Select(
            i => new InventorySaveData.SavedInventionData(
                i.InventionData.SaveableGUID, 
                i.CurrentProgress)));

        inventorySaveData.GadgetInventionDatas.AddRange(this.gadgetInventions.Select(
            i => new InventorySaveData.SavedInventionData(
                i.InventionData.SaveableGUID,
                i.CurrentProgress)));

        inventorySaveData.Parts.AddRange(this.parts.Select(p => p.SaveableGUID));

        inventorySaveData.WidgetDatas.AddRange(this.widgets.Select(w => new SaveGameData.SavedWidget(w)));

        inventorySaveData.Schematics.AddRange(this.schematics.Select(s => s.SaveableGUID));

        inventorySaveData.DungeonKeys.AddRange(this.dungeonKeys.Select(d => d.SaveableGUID));

        inventorySaveData.ItemUpgrades.AddRange(this.itemUpgrades.Select(i => i.SaveableGUID));

        inventorySaveData.Patches.AddRange(this.patches.Select(i => i.SaveableGUID));

        inventorySaveData.GenericRewards.AddRange(this.genericRewards.Select(i => i.SaveableGUID));

        return inventorySaveData;
    }

    #region Currency Interface
    /// <summary>
    /// Adds to the matching entry, which is created at zero first if needed. Example: holding 5
    /// coins, adding 3 leaves 8 and sends one CurrencyAdded message carrying 3. The amount is also
    /// added to the running totals in the current save game.
    /// </summary>
    public void AddCurrencyAmount(CurrencyAmount currencyAmount)
    {
        if(!this.HasEntryForCurrencyCategory(currencyAmount.Currency))
        {
            this.currencies.Add(new CurrencyAmount(currencyAmount.Currency, 0));
        }

        foreach (var currency in this.currencies)
        {
            if (currency.Currency == currencyAmount.Currency)
            {
                // Assigning through the foreach variable changes the stored entry, which compiles
                // only because CurrencyAmount is a reference type.
                currency.Amount += currencyAmount.Amount;

                this.NotificationListeners.SendMessageToAll(new Notify.CurrencyAdded(){
                    CurrencyAmount = currencyAmount
                });
            }
        }

        ApplicationManager.Instance.CurrentSaveGameData.AddToTotalCurrencyAmounts(currencyAmount);
    }

    public void RemoveCurrencyAmount(CurrencyAmount currencyAmount)
    {
        // Throws only when there is no entry and a positive amount is requested. A request of zero
        // or less for an unknown currency matches nothing and sends no message.
        if (!this.HasEntryForCurrencyCategory(currencyAmount.Currency) && currencyAmount.Amount > 0)
        {
            throw new InvalidOperationException(string.Format("Trying to Remove Currency (amount: {0}) from inventory but no currency of the category [{1}] exists.",
                currencyAmount.Amount, currencyAmount.Currency));
        }

        foreach (var currency in this.currencies)
        {
            if (currency.Currency == currencyAmount.Currency)
            {
                // Clamps so the balance never goes below zero. Example: holding 5 and removing 8
                // removes 5, leaves 0, and reports 5 in CurrencyRemoved. Save-game totals are not
                // reduced.
                int amountRemoved = Mathf.Min(currency.Amount, currencyAmount.Amount);
                currency.Amount -= amountRemoved;

                var notificationAmount = new CurrencyAmount(currencyAmount.Currency, amountRemoved);
                this.NotificationListeners.SendMessageToAll(new Notify.CurrencyRemoved()
                    {
                        CurrencyAmount = notificationAmount
                    }
                );
            }
        }
    }

    /// <returns>The amount of the specified currency, or zero if none found.</returns>
    /// <param name="currency">Currency.</param>
    public int GetAmountOfCurrency(Currency currency)
    {
        // Returns the first matching entry's balance. A currency that was added and then fully
        // spent returns 0 from its kept entry.
        foreach (var carriedCurrency in this.currencies)
        {
            if (carriedCurrency.Currency == currency)
            {
                return carriedCurrency.Amount;
            }
        }

        return 0;
    }
    #endregion

    public bool HasDungeonKey(DungeonKey keyToFind)
    {
        return this.dungeonKeys.Contains(keyToFind);
    }

    /// <summary>
    /// Throws KeyNotFoundException when the key is absent. List.Remove takes out only the first
    /// equal key, so one copy is removed when the key was added more than once.
    /// </summary>
    public void RemoveDungeonKey(DungeonKey keyToRemove)
    {
        if (!this.dungeonKeys.Contains(keyToRemove))
        {
            throw new KeyNotFoundException(string.Format("Trying to remove a DungeonKey [{0}] from an Inventory but no key of that type found. Make sure the key has been added.",
                keyToRemove
            ));
        }

        this.dungeonKeys.Remove(keyToRemove);
        this.NotificationListeners.SendMessageToAll(new Notify.RewardRemoved()
            {
                Reward = keyToRemove,
                TypeOfReward = RewardType.DungeonKey
            }
            
        );
    }

    #region Universal Reward Functions
    /// <summary>
    /// Adds the reward. If the reward is null, or a gun or gadget
    /// that is already carried, nothing is added.
    /// </summary>
    /// <param name="reward">Reward.</param>
	public void AddReward(Reward reward)
	{
		// The InventionData test comes first, so guns, gadgets and gear always go through
		// AddInvention. A plain Currency adds exactly 1. A CurrencyAmountReward adds its own
		// amount. A reward matching none of these types, including null, is ignored without an
		// error.
		if (reward is InventionData)
        {
            this.AddInvention((InventionData)reward);
        }
        else if (reward is Part)
        {
            this.AddPart((Part)reward);
        }
        else if (reward is DungeonKey)
        {
            this.AddDungeonKey((DungeonKey)reward);
        }
        else if (reward is WidgetData)
        {
            this.AddWidget((WidgetData)reward);
        }
        else if (reward is Schematic)
        {
            this.AddSchematic((Schematic)reward);
        }
        else if (reward is ItemUpgrade)
        {
            this.AddItemUpgrade((ItemUpgrade)reward);
        }
        else if (reward is Patch)
        {
            this.AddPatch((Patch)reward);
        }
        else if (reward is Currency)
        {
            this.AddCurrencyAmount(new CurrencyAmount((Currency)reward, 1));
        }
        else if (reward is CurrencyAmountReward)
        {
            this.AddCurrencyAmountReward((CurrencyAmountReward)reward);
        }
        else if (reward is GenericReward)
        {
            this.AddGenericReward((GenericReward)reward);
        }
    }

    /// <summary>
    /// Gear is always appended, even when it is already held. Guns and gadgets are added only if
    /// not already held, and nothing is sent when they are skipped. InventionData of any other type
    /// is ignored. New inventions start at Prototyped unless a progress is given.
    /// </summary>
    public void AddInvention(InventionData inventionData, Invention.Progress inventionProgress = Invention.Progress.Prototyped)
    {
        if(inventionData is Gear)
        {
            Gear gear = (Gear)inventionData;
            this.gearInventions.Add(new Invention(gear, inventionProgress));
            this.NotificationListeners.SendMessageToAll(
                new Notify.RewardAdded()
                {
                    Reward = gear,
                    TypeOfReward = RewardType.Gear
                });
        }
        else if(inventionData is GunData)
        {
            GunData gunData = (GunData)inventionData;
            if(!this.HasEquippableItem(gunData))
            {
                this.gunInventions.Add(new Invention(gunData, inventionProgress));
                this.NotificationListeners.SendMessageToAll(
                    new Notify.RewardAdded()
                    {
                        Reward = gunData,
                        TypeOfReward = RewardType.Gun
                    });
            }
        }
        else if(inventionData is GadgetData)
        {
            GadgetData gadgetData = (GadgetData)inventionData;
            if(!this.HasEquippableItem(gadgetData))
            {
                this.gadgetInventions.Add(new Invention(gadgetData, inventionProgress));
                this.NotificationListeners.SendMessageToAll(
                    new Notify.RewardAdded()
                    {
                        Reward = gadgetData,
                        TypeOfReward = RewardType.Gadget
                    });
            }
        }
    }

    /// <summary>
    /// Counts an invention at any progress, including Schematic.
    /// </summary>
    public bool HasInvention(InventionData inventionData)
    {
        return this.GetInvention(inventionData) != null;
    }

    /// <summary>
    /// Throws ArgumentException when the invention is not held, so call HasInvention first if the
    /// item may be missing.
    /// </summary>
    public Invention.Progress GetInventionProgress(InventionData inventionData)
    {
        var invention = this.GetInvention(inventionData);
        if (invention == null)
        {
            throw new ArgumentException(string.Format("Inventory does not contain [{0}]!", inventionData.name));
        }

        return invention.CurrentProgress;
    }

    /// <summary>
    /// Throws under the same condition as GetInventionProgress. The change goes through
    /// Invention.SetProgress, and no inventory message is sent.
    /// </summary>
    public void SetInventionProgress(InventionData inventionData, Invention.Progress progress)
    {
        var invention = this.GetInvention(inventionData);
        if (invention == null)
        {
            throw new ArgumentException(string.Format("Inventory does not contain [{0}]!", inventionData.name));
        }

        invention.SetProgress(progress);
    }
        
    /// <summary>
    /// Looks at all three invention lists regardless of progress, so an item lowered to Schematic
    /// still counts.
    /// </summary>
    public bool HasItemThatUsesEnergy()
    {
        Invention gadget = this.gadgetInventions.Find(g => g.InventionData.EnergyCost.HasAnyCost);
        Invention gun = this.gunInventions.Find(g => g.InventionData.EnergyCost.HasAnyCost);
        Invention gear = this.gearInventions.Find(g => g.InventionData.EnergyCost.HasAnyCost);

        return gadget != null || gun != null || gear != null;
    }

    /// <summary>
    /// Only guns and gadgets count. Gear is not equippable here.
    /// </summary>
    public bool HasAnyEquippableInvention()
    {
        return this.gadgetInventions.Count > 0 || this.gunInventions.Count > 0;
    }

    /// <summary>
    /// Removes breakable gear first, so such gear is dropped outright instead of being lowered to
    /// Schematic. Then it lowers every remaining Prototyped invention and removes breakable guns,
    /// gadgets and widgets.
    /// </summary>
    public void BreakAllBreakableItems()
    {
        this.BreakAllDisruptibleGear();
        this.BreakAllPrototypeInventions();
    }

    private void BreakAllPrototypeInventions()
    {
        // Example: a Prototyped gun without BreaksOnDeath stays held at Schematic progress. A
        // Prototyped gun with BreaksOnDeath is lowered here and then removed by the loop below.
        foreach (Invention gadgetInvention in this.gadgetInventions)
        {
            if (gadgetInvention.CurrentProgress == Invention.Progress.Prototyped)
            {
                gadgetInvention.SetProgress(Invention.Progress.Schematic);
            }
        }

        foreach (Invention gunInvention in this.gunInventions)
        {
            if (gunInvention.CurrentProgress == Invention.Progress.Prototyped)
            {
                gunInvention.SetProgress(Invention.Progress.Schematic);
            }
        }

        foreach (Invention gearInvention in this.gearInventions)
        {
            if (gearInvention.CurrentProgress == Invention.Progress.Prototyped)
            {
                gearInvention.SetProgress(Invention.Progress.Schematic);
            }
        }

        // Loops over the new arrays that GadgetDatas, GunDatas and Widgets build, so removing
        // items from the underlying lists does not break the loop.
        foreach (GadgetData gadget in this.GadgetDatas)
        {
            if (gadget.BreaksOnDeath)
            {
                this.RemoveGadget(gadget);
            }
        }

        foreach (GunData gun in this.GunDatas)
        {
            if (gun.BreaksOnDeath)
            {
                this.RemoveGun(gun);
            }
        }

        // Removes the whole widget whatever charges it has left, and sends RewardRemoved with its
        // data.
        foreach (Widget widget in this.Widgets)
        {
            if (widget.Data.BreaksOnDeath)
            {
                this.RemoveWidget(widget);
            }
        }
    }

    private void BreakAllDisruptibleGear()
    {
        foreach (Gear gear in this.Gear)
        {
            if (gear.BreaksOnDeath)
            { 
                this.RemoveGear(gear);
            }
        }
    }

    /// <summary>
    /// Sends each supported type to its remove helper, and each helper throws if the item is not
    /// held. WidgetData, ItemUpgrade and any other InventionData subtype throw
    /// NotSupportedException. A Currency removes 1. A CurrencyAmountReward, a GenericReward or null
    /// matches no branch and does nothing.
    /// </summary>
    public void RemoveReward(Reward reward)
    {
        if(reward is InventionData)
        {
            if(reward is GunData)
            {
                this.RemoveGun((GunData)reward);
            }
            else if(reward is GadgetData)
            {
                this.RemoveGadget((GadgetData)reward);
            }
            else if(reward is Gear)
            {
                this.RemoveGear((Gear)reward);
            }
            else
            {
                throw new NotSupportedException("Trying to Remove ItemData from Inventory but no function exists to remove ItemData. Double check that you are " +
                    "requesting the correct type, and if so, add the function to remove ItemData.");
            }
        }
        else if (reward is Part) 
        {
            this.RemovePart((Part)reward);
        }
        else if (reward is DungeonKey)
        {
            this.RemoveDungeonKey((DungeonKey)reward);
        }
        else if (reward is WidgetData)
        {
            throw new NotSupportedException("Trying to Remove WidgetData from Inventory but no function exists to remove WidgetData. Double check that you are " +
                "requesting the correct type, and if so, add the function to remove WidgetData.");
        }
        else if (reward is Schematic)
        {
            this.RemoveSchematic((Schematic)reward);
        }
        else if (reward is ItemUpgrade)
        {
            throw new NotSupportedException("Trying to Remove ItemUpgrade from Inventory but no function exists to remove ItemUpgrades. Double check that you are " +
                "requesting the correct type, and if so, add the function to remove ItemUpgrades.");
        }
        else if (reward is Patch)
        {
            this.RemovePatch((Patch)reward);
        }
        else if (reward is Currency)
        {
            this.RemoveCurrencyAmount(new CurrencyAmount((Currency)reward, 1));
        }
    }

    public void RemoveGun(GunData gun)
    {
        // Matches by the invention's data, so the first held gun of that data is removed.
        // RemoveGadget and RemoveGear below follow the same pattern.
        Invention inventionToRemove = this.gunInventions.Find(i => i.InventionData == gun);

        if (inventionToRemove != null)
        {
            this.gunInventions.Remove(inventionToRemove);
            this.NotificationListeners.SendMessageToAll(
                new Notify.RewardRemoved()
                {
                    Reward = gun,
                    TypeOfReward = RewardType.Gun
                });
        }
        else
        {
            // Throws ArgumentException when the gun is not held, and no message is sent.
            throw new ArgumentException(string.Format("Attempted to remove gun ({0}) that isn't in player inventory.", 
                gun.name));
        }
    }

    public void RemoveGadget(GadgetData gadget)
    {
        Invention inventionToRemove = this.gadgetInventions.Find(i => i.InventionData == gadget);

        if (inventionToRemove != null)
        {
            this.gadgetInventions.Remove(inventionToRemove);
            this.NotificationListeners.SendMessageToAll(
                new Notify.RewardRemoved()
                {
                    Reward = gadget,
                    TypeOfReward = RewardType.Gadget
                });
        }
        else
        {
            throw new ArgumentException(string.Format("Attempted to remove gadget ({0}) that isn't in player inventory.", 
                gadget.name));
        }
    }

    public void RemoveGear(Gear gear)
    {
        Invention inventionToRemove = this.gearInventions.Find(i => i.InventionData == gear);

        if (inventionToRemove != null)
        {
            this.gearInventions.Remove(inventionToRemove);
            this.NotificationListeners.SendMessageToAll(
                new Notify.RewardRemoved()
                {
                    Reward = gear,
                    TypeOfReward = RewardType.Gear
                });
        }
        else
        {
            throw new ArgumentException(string.Format("Attempted to remove gear ({0}) that isn't in player inventory.", 
                gear.name));
        }
    }

    public void RemovePart(Part part)
    {
        // Checks by equality here, while HasReward matches parts by PartType, so the two can give
        // different answers for a different part of the same type.
        if (this.parts.Contains(part))
        {
            this.parts.Remove(part);
            this.NotificationListeners.SendMessageToAll(
                new Notify.RewardRemoved()
                {
                    Reward = part,
                    TypeOfReward = RewardType.Part
                });
        }
        else
        {
            throw new ArgumentException(string.Format("Attempted to remove part ({0}) that isn't in player inventory.", 
                part.name));
        }
    }

    public void RemovePatch(Patch patch)
    {
        // The presence check goes through HasReward, which compares patches by SaveableGUID, while
        // List.Remove compares by equality.
        if (this.HasReward(patch))
        {
            this.patches.Remove(patch);
            this.NotificationListeners.SendMessageToAll(
                new Notify.RewardRemoved()
                {
                    Reward = patch,
                    TypeOfReward = RewardType.Patch
                });
        }
        else
        {
            throw new ArgumentException(string.Format("Attempted to remove patch ({0}) that isn't in player inventory.",
                patch));
        }
    }

    public void RemoveWidget(Widget widget)
    {
        // The RewardRemoved message carries the widget's data, matching what AddWidget reports,
        // not the Widget instance.
        if (this.widgets.Contains(widget))
        {
            this.widgets.Remove(widget);
            this.NotificationListeners.SendMessageToAll(
                new Notify.RewardRemoved()
                {
                    Reward = widget.Data,
                    TypeOfReward = RewardType.Widget
                });
        }
        else
        {
            throw new ArgumentException(string.Format("Attempted to remove Widget ({0}) that isn't in player inventory.", 
                widget));
        }
    }

    /// <summary>
    /// Consumes a charge of a widget in the player's inventory, removing it when no charges remain
    /// </summary>
    /// <param name="widget">Widget.</param>
    public void ConsumeWidget(Widget widget)
    {
        // When usable gear enables RecycleWidgets and the random check passes, no charge is used
        // and only WidgetRecycled is sent. Otherwise one charge is used. Example: a widget with 1
        // charge drops to 0 and is removed through RemoveWidget, which sends RewardRemoved.
        if (this.widgets.Contains(widget))
        {
            if (this.HasGearThatEnablesFunctionality(GearAttribute.GearEnabledFunctionality.RecycleWidgets)
                && RandomUtilities.RandomChance(20)
                )
            {
                this.NotificationListeners.SendMessageToAll(new Notify.WidgetRecycled
                    {
                        RecycledWidget = widget
                    }
                );

                return;
            }

            widget.ConsumeCharge();

            if (widget.NumCharges <= 0)
            {
                this.RemoveWidget(widget);
            }

        }
        else
        {
            // Throws when the widget instance is not held, even though the message text says
            // remove.
            throw new ArgumentException(string.Format("Attempted to remove widget ({0}) that isn't in player inventory.", 
                widget.Data.name));
        }
    }

    public void RemoveSchematic(Schematic schematic)
    {
        if(this.schematics.Contains(schematic))
        {
            this.schematics.Remove(schematic);
            this.NotificationListeners.SendMessageToAll(
                new Notify.RewardRemoved()
                {
                    Reward = schematic,
                    TypeOfReward = RewardType.Schematic
                });
        }
        else
        {
            throw new ArgumentException(string.Format("Attempted to remove schematic ({0}) that isn't in player inventory.", 
                schematic.name));
        }
    }

    #endregion


    /// <summary>
    /// Looks at every schematic's invention data that is Gear, whatever its progress, so a
    /// schematic can enable a function that UsableGear-based checks would not.
    /// </summary>
    public bool HasSchematicThatEnablesFunctionality(GearAttribute.GearEnabledFunctionality functionality)
    {
        // Schematics can sometimes let you use gear that has attributes
        foreach (var schematic in this.Schematics)
        {
            Gear gear = schematic.InventionData as Gear;
            if (gear != null
                && gear.EnablesFunctionality(functionality))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// True only for guns or gadgets already held. Gear and every other type always give false.
    /// </summary>
    public bool HasEquippableItem(ItemData itemData)
    {
        if(itemData is GadgetData)
        {
            return this.HasGadget((GadgetData)itemData);
        }
        else if(itemData is GunData)
        {
            return this.HasGun((GunData)itemData);
        }
        else 
        {
            return false;
        }
    }

    /// <summary>
    /// This check and the two below return true on the first usable gear that matches, and false
    /// when no gear is at Prototyped or Invented progress.
    /// </summary>
    public bool HasGearWithMechanic(GearAttribute.GearMechanic mechanic)
    {
        foreach(Gear gear in this.UsableGear)
        {
            if(gear.HasMechanic(mechanic))
            {
                return true;
            }
        }
        return false;
    }

    public bool HasGearThatAffectsStat(StatType statType)
    {
        foreach(Gear gear in this.UsableGear)
        {
            if(gear.AffectsStat(statType))
            {
                return true;
            }
        }

        return false;
    }

    public bool HasGearThatEnablesFunctionality(GearAttribute.GearEnabledFunctionality functionality)
    {
        foreach(Gear gear in this.UsableGear)
        {
            if(gear.EnablesFunctionality(functionality))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Applies each usable gear in list order. Each one receives the running value and the original
    /// initialValue. With no usable gear, initialValue is returned unchanged.
    /// </summary>
    public float ApplyGearToStatValue(StatDescriptor statDescriptor, float initialValue)
    {
        float value = initialValue;
        foreach(Gear gear in this.UsableGear)
        {
            value = gear.ApplyAttributesToStatValue(statDescriptor, value, initialValue);
        }
        return value;
    }

    #region Universal Reward Functions
    public bool HasReward(Reward reward)
    {
        // Any ItemData that is not GunData is cast to GadgetData, and any InventionData that is
        // not ItemData is cast to Gear, so other subtypes would fail those casts.
        if (reward is InventionData)
        {
            if(reward is ItemData)
            {
                if(reward is GunData)
                {
                    return this.HasGun((GunData)reward);
                }
                else // GadgetData
                {
                    return this.HasGadget((GadgetData)reward);
                }
            }
            else
            {
                return this.HasGear((Gear)reward);
            }
        }
        else if (reward is Part)
        {
            // Any held part with the same PartType counts, not only the same asset.
            return this.parts.FindIndex(i => i.PartType == ((Part)reward).PartType) >= 0;
        }
        else if (reward is DungeonKey)
        {
            return this.HasDungeonKey((DungeonKey)reward);
        }
        else if (reward is WidgetData)
        {
            // Widgets, schematics and patches are matched by SaveableGUID, so a different instance
            // with the same GUID still counts as held.
            return this.widgets.FindIndex(i => i.Data.SaveableGUID == ((WidgetData)reward).SaveableGUID) >= 0;
        }
        else if (reward is Schematic)
        {
            return this.schematics.FindIndex(i => i.SaveableGUID == ((Schematic)reward).SaveableGUID) >= 0;
        }
        else if (reward is ItemUpgrade)
        {
            throw new NotSupportedException("Trying to Check for ItemUpgrade in Inventory but no function exists to query ItemUpgrades. Double check that you are " +
                "requesting the correct type, and if so, add the function to query ItemUpgrades.");
        }
        else if (reward is Patch)
        {
            return this.patches.FindIndex(i => i.SaveableGUID == ((Patch)reward).SaveableGUID) >= 0;
        }
        else if (reward is Currency)
        {
            // True whenever an entry exists, even one whose balance has fallen to zero.
            return this.HasEntryForCurrencyCategory((Currency)reward);
        }

        // GenericReward, CurrencyAmountReward and any unlisted type give false.
        return false;
    }
    #endregion

    #region Gear Interface
    /// <summary>
    /// Counts gear at any progress, unlike the UsableGear-based queries.
    /// </summary>
    public bool HasGear(Gear gearData)
    {
        return this.gearInventions.FindIndex(i => i.InventionData == gearData) >= 0;
    }
    #endregion


    /// <summary>
    /// Creates a fresh, empty set of lists and a new listener set. It is used by the constructor
    /// and by InitFromInventorySaveData, which saves and restores the listeners around this call.
    /// </summary>
    private void Initialize()
    {
        this.currencies = new List<CurrencyAmount>();
        this.gearInventions = new List<Invention>();
        this.gunInventions = new List<Invention>();
        this.gadgetInventions = new List<Invention>();
        this.parts = new List<Part>();
        this.widgets = new List<Widget>();
        this.schematics = new List<Schematic>();
        this.dungeonKeys = new List<DungeonKey>();
        this.itemUpgrades = new List<ItemUpgrade>();
        this.patches = new List<Patch>();
        this.genericRewards = new List<GenericReward>();

        this.notificationListeners = new NotificationListeners();
    }

    private void AddPart(Part part)
    {
        this.parts.Add(part);

        this.NotificationListeners.SendMessageToAll(
            new Notify.RewardAdded()
            {
                Reward = part,
                TypeOfReward = RewardType.Part
            });
    }

    /// <summary>
    /// Sends two messages in turn: CurrencyAdded from AddCurrencyAmount, then RewardAdded with type
    /// Currency and the whole reward.
    /// </summary>
    private void AddCurrencyAmountReward(CurrencyAmountReward currencyAmountReward)
    {
        this.AddCurrencyAmount(currencyAmountReward.CurrencyAmount);

        this.NotificationListeners.SendMessageToAll(
            new Notify.RewardAdded()
            {
                Reward = currencyAmountReward,
                TypeOfReward = RewardType.Currency
            });
    }

    private void AddDungeonKey(DungeonKey dungeonKey)
    {
        this.dungeonKeys.Add(dungeonKey);

        this.NotificationListeners.SendMessageToAll(
            new Notify.RewardAdded()
            {
                Reward = dungeonKey,
                TypeOfReward = RewardType.DungeonKey
            });
    }

    /// <summary>
    /// Example: holding a widget with 2 charges, adding its data again with InitialNumUses of 3
    /// leaves one entry with 5 charges. RewardAdded is sent in both the new-entry and the merge
    /// case.
    /// </summary>
    private void AddWidget(WidgetData widgetData)
    {
        Widget existingWidget = this.widgets.SingleOrDefault(w => w.Data == widgetData);
        if (existingWidget == null)
        {
            this.widgets.Add(new Widget(widgetData, widgetData.InitialNumUses));
        }
        else
        {
            existingWidget.AddCharges(widgetData.InitialNumUses);
        }

        this.NotificationListeners.SendMessageToAll(
            new Notify.RewardAdded()
            {
                Reward = widgetData,
                TypeOfReward = RewardType.Widget
            });
    }

    private void AddSchematic(Schematic schematic)
    {
        this.schematics.Add(schematic);

        this.NotificationListeners.SendMessageToAll(
            new Notify.RewardAdded()
            {
                Reward = schematic,
                TypeOfReward = RewardType.Schematic
            });
    }

    private void AddItemUpgrade(ItemUpgrade itemUpgrade)
    {
        this.itemUpgrades.Add(itemUpgrade);

        this.NotificationListeners.SendMessageToAll(
            new Notify.RewardAdded()
            {
                Reward = itemUpgrade,
                TypeOfReward = RewardType.ItemUpgrade
            });
    }

    private void AddPatch(Patch patch)
    {
        this.patches.Add(patch);

        this.NotificationListeners.SendMessageToAll(
            new Notify.RewardAdded()
            {
                Reward = patch,
                TypeOfReward = RewardType.Patch
            });
    }

    private void AddGenericReward(GenericReward reward)
    {
        this.genericRewards.Add(reward);

        this.NotificationListeners.SendMessageToAll(
            new Notify.RewardAdded()
            {
                Reward = reward,
                TypeOfReward = RewardType.GenericReward
            });
    }

    #region Universal Item Functions
    /// <summary>
    /// Both checks match by data at any progress. HasEquippableItem uses them to block duplicate
    /// guns and gadgets in AddInvention.
    /// </summary>
    private bool HasGun(GunData gunData)
    {
        return this.gunInventions.FindIndex(i => i.InventionData == gunData) >= 0;
    }

    private bool HasGadget(GadgetData gadgetData)
    {
        return this.gadgetInventions.FindIndex(i => i.InventionData == gadgetData) >= 0;
    }
    #endregion

    #region Currency Helper Functions
    private bool HasEntryForCurrencyCategory(Currency category)
    {
        foreach(var currency in this.currencies)
        {
            if(currency.Currency == category)
            {
                return true; 
            }
        }
        return false;
    }
    #endregion

    /// <summary>
    /// Chooses the list by the runtime type of the data. Returns null when the item is not held or
    /// is not Gear, GunData or GadgetData, so callers test for null.
    /// </summary>
    private Invention GetInvention(InventionData inventionData)
    {
        if(inventionData is Gear)
        {
            var index = this.gearInventions.FindIndex(i => i.InventionData == inventionData);
            if(index >= 0)
            {
                return this.gearInventions[index];
            }
        }
        else if(inventionData is GunData)
        {
            var index = this.gunInventions.FindIndex(i => i.InventionData == inventionData);
            if(index >= 0)
            {
                return this.gunInventions[index];
            }
        }
        else if(inventionData is GadgetData)
        {
            var index = this.gadgetInventions.FindIndex(i => i.InventionData == inventionData);
            if(index >= 0)
            {
                return this.gadgetInventions[index];
            }
        }
        return null;
    }

    /// <summary>
    /// Keeps only Prototyped or Invented entries and casts each entry's data to T, so the list
    /// passed in must hold only T data.
    /// </summary>
    private T[] GetUsableInvention<T>(List<Invention> inventions) where T : InventionData
    {
        var usableInvention = new List<T>();
        foreach(var invention in inventions)
        {
            if(invention.CurrentProgress == Invention.Progress.Prototyped
                || invention.CurrentProgress == Invention.Progress.Invented)
            {
                usableInvention.Add((T)invention.InventionData);
            }
        }
        return usableInvention.ToArray();
    }

    /// <summary>
    /// Object that contains all serializable data for the Inventory
    /// </summary>
    [Serializable]
    public class InventorySaveData 
    {
        /// <summary>
        /// The constructor creates every list, so ExportToInventorySaveData can AddRange into them
        /// straight away.
        /// </summary>
        [SerializeField]
        public List<SaveGameData.SavedCurrencyAmount> CurrencyDatas;
        [SerializeField]
        public List<InventorySaveData.SavedInventionData> GearInventionDatas;
        [SerializeField]
        public List<InventorySaveData.SavedInventionData> GunInventionDatas;
        [SerializeField]
        public List<InventorySaveData.SavedInventionData> GadgetInventionDatas;
        [SerializeField]
        public List<SaveableGUID> Parts;
        [SerializeField]
        public List<SaveGameData.SavedWidget> WidgetDatas;
        [SerializeField]
        public List<SaveableGUID> Schematics;
        [SerializeField]
        public List<SaveableGUID> DungeonKeys;
        [SerializeField]
        public List<SaveableGUID> ItemUpgrades;
        [SerializeField]
        public List<SaveableGUID> Patches;
        [SerializeField]
        public List<SaveableGUID> GenericRewards;

        public InventorySaveData()
        {
            this.CurrencyDatas = new List<SaveGameData.SavedCurrencyAmount>();
            this.GearInventionDatas = new List<SavedInventionData>();
            this.GunInventionDatas = new List<SavedInventionData>();
            this.GadgetInventionDatas = new List<SavedInventionData>();
            this.Parts = new List<SaveableGUID>();
            this.WidgetDatas = new List<SaveGameData.SavedWidget>();
            this.Schematics = new List<SaveableGUID>();
            this.DungeonKeys = new List<SaveableGUID>();
            this.ItemUpgrades = new List<SaveableGUID>();
            this.Patches = new List<SaveableGUID>();
            this.GenericRewards = new List<SaveableGUID>();
        }

        /// <summary>
        /// Lets callers add a patch GUID straight into saved data without loading an Inventory.
        /// </summary>
        public void AddPatch(Patch patch)
        {
            this.Patches.Add(patch.SaveableGUID);
        }

        /// <summary>
        /// Removes at most one entry with the given GUID from each list, because FirstOrDefault and
        /// List.Remove act on the first match only. The GUID is removed from every list it appears
        /// in. Currencies are not touched.
        /// </summary>
        public void RemoveSaveableGUID(SaveableGUID guid)
        {
            var savedWidget = this.WidgetDatas.FirstOrDefault(w => w.WidgetDataGUID == guid);
            if(savedWidget != null)
            {
                this.WidgetDatas.Remove(savedWidget);
            }

            var savedGear = this.GearInventionDatas.FirstOrDefault(g => g.InventionDataGUID == guid);
            if(savedGear != null)
            {
                this.GearInventionDatas.Remove(savedGear);
            }

            var savedGun = this.GunInventionDatas.FirstOrDefault(g => g.InventionDataGUID == guid);
            if(savedGun != null)
            {
                this.GunInventionDatas.Remove(savedGun);
            }

            var savedGadget = this.GadgetInventionDatas.FirstOrDefault(g => g.InventionDataGUID == guid);
            if(savedGadget != null)
            {
                this.GadgetInventionDatas.Remove(savedGadget);
            }

            if(this.Parts.Contains(guid))
            {
                this.Parts.Remove(guid);
            }

            if(this.Schematics.Contains(guid))
            {
                this.Schematics.Remove(guid);
            }

            if (this.DungeonKeys.Contains(guid))
            {
                this.DungeonKeys.Remove(guid);
            }

            if (this.ItemUpgrades.Contains(guid))
            {
                this.ItemUpgrades.Remove(guid);
            }

            if (this.Patches.Contains(guid))
            {
                this.Patches.Remove(guid);
            }

            if (this.GenericRewards.Contains(guid))
            {
                this.GenericRewards.Remove(guid);
            }
        }

        /// <summary>
        /// Holds one invention's asset GUID and progress. The fields are private but marked
        /// SerializeField, so Unity's serializer still stores them while other code can only read
        /// them through the getters.
        /// </summary>
        [Serializable]
        public class SavedInventionData 
        {
            [SerializeField]
            private SaveableGUID inventionDataGUID;
            [SerializeField]
            private Invention.Progress inventionProgress;

            /// <summary>
            /// Private parameterless constructor, so code outside the class must supply both
            /// values.
            /// </summary>
            private SavedInventionData()
            {
            }

            public SavedInventionData(SaveableGUID inventionDataGUID, Invention.Progress inventionProgress)
            {
                this.inventionDataGUID = inventionDataGUID;
                this.inventionProgress = inventionProgress;
            }

            public SaveableGUID InventionDataGUID
            {
                get { return this.inventionDataGUID; }
            }

            public Invention.Progress InventionProgress
            {
                get { return this.inventionProgress; }
            }
        }
    }
}
