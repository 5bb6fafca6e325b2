/*
 * Sells one Reward for a scrap cost. The reward, its sprite and its cost are set from the
 * inspector or through SetRewardToGive. On use, either the HUD purchase dialog opens with
 * AwardItemToItemUser as its completion, or, when the description is hidden, the reward is awarded
 * at once. Awarding adds the reward to the user's inventory, kills the Pickup (which makes
 * IsUsable false) and raises RewardPurchased. SetSoldOut hides the item behind a sign spawned on
 * first need, whose talk component explains why the item is gone.
 */
using System;
using static FX.Messages;
using MelbeTiaGames.Sparklite.UI;
using MelbeTiaGames.StateMachine;
using MelbeTiaGames.Tools;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Simple shop interactable that provides a reward in exchange for a cost.
/// </summary>
public sealed class ShopItemInteractable : Interactable
{
    [Header("Shop Item")]
    [SerializeField]
    [Tooltip("Prefab to show when there is no item here anymore ever.")]
    private Doodad soldOutSignPrefab;

    [NotNull]
    [SerializeField]
    [Tooltip("The reward that will be acquired when used.")]
    private Reward rewardToGive;

    /// <summary>
    /// When true, DisplayInfo is empty and use is instant, with no purchase dialog.
    /// </summary>
    [SerializeField]
    [Tooltip("Whether the interact prompt should also show the Item's description or not.")]
    private bool hidePromptDescription;

    [SerializeField]
    [Tooltip("The SpriteRenderer that displays the item. Null will draw nothing.")]
    private SpriteRenderer itemRenderer;

    [SerializeField]
    private DialogueNode soldOutDialogueNode;

    [SerializeField]
    private DialogueNode outOfStockDialogueNode;

    private Doodad soldOutSign;

    public event Action<Reward> RewardPurchased;

    public enum StockStatus
    {
        InStock,
        TemporarilyOutOfStock,
        SoldOut
    }

    public override DisplayInformation DisplayInfo
    {
        get
        {
            if (hidePromptDescription == true)
            {
                return new DisplayInformation();
            }

            DisplayInformation baseInfo = base.DisplayInfo;
            // Each field falls back to the reward's own sprite, name or description only when the
            // base value is null, so values set on the interactable take priority.
            Sprite icon = baseInfo.Icon != null ? baseInfo.Icon : this.RewardToGive.WorldSprite;
            GameStringInfo nameString = baseInfo.Name != null ? baseInfo.Name : this.RewardToGive.DisplayName;
            GameStringInfo descString = baseInfo.Description != null ? baseInfo.Description : this.RewardToGive.DescriptionText;
            var toReturn = new DisplayInformation(icon, nameString, descString);

            return toReturn;
        }
    }

    public Reward RewardToGive
    {
        get { return this.rewardToGive; }
    }

    protected override bool IsInstantUse
    {
        get { return this.hidePromptDescription; }
    }

    public override bool IsUsable()
    {
        // Usable only while the sibling Pickup is alive; a purchase sends it Die.
        return this.GetComponent<Pickup>().IsAlive;
    }

    public override bool IsUserEligible(InteractableUser user)
    {
        if (!base.IsUserEligible(user))
        {
            return false;
        }

        // A user without an InventoryUser is refused, because awarding reads that component.
        return user.GetComponent<InventoryUser>() != null;
    }

    public void SetRewardToGive(Reward reward)
    {
        // This path resets the cost to the reward's default scrap price.
        this.SetupInteractableForItem(reward);
    }

    public void SetSoldOut(StockStatus stockStatus)
    {
        if (stockStatus != StockStatus.InStock)
        {
            // The sign is spawned once and reused on later calls; it is only shown or hidden after
            // that.
            if (this.soldOutSign == null)
            {
                // Spawn the sold out sign at the same position, facing down
                var signPosition = new TopDown2DVector(this.transform.position);
                this.soldOutSign = WorldObject.Spawn2D<Doodad>(this.soldOutSignPrefab, signPosition, -90f);
            }

            this.soldOutSign.gameObject.SetActive(true);
            this.gameObject.SetActive(false);

            var talker = this.soldOutSign.GetComponent<TalkInteractable>();
            // TemporarilyOutOfStock picks the out-of-stock line; SoldOut picks the sold-out line.
            var node = stockStatus == StockStatus.TemporarilyOutOfStock ?
                this.outOfStockDialogueNode : this.soldOutDialogueNode;
            talker.SetNextTextNode(node);

            this.SetInteractTriggerEnabled(true);
        }
        else
        {
            if (this.soldOutSign != null)
            {
                this.soldOutSign.gameObject.SetActive(false);
            }

            this.gameObject.SetActive(true); // Activate after sold out so we can override interactable setting
            // Restocking keeps the current InteractCost instead of recomputing it from the
            // reward's default price.
            this.SetupInteractableForItem(this.rewardToGive, this.InteractCost);
            this.SetInteractTriggerEnabled(true);
        }
    }

    protected override void Reset()
    {
        base.Reset();

        this.itemRenderer = this.GetComponentInChildren<SpriteRenderer>();
    }

    protected override void OnEnterUseInteractable()
    {
        if (this.hidePromptDescription == false)
        {
            var hud = Singleton<LevelManager>.Instance.SpawnedHUD as HUD;
            // If the spawned HUD is not a HUD, no dialog appears and nothing is awarded, but the
            // base use still starts.
            hud?.ShowPurchaseDialog(this, this.CurrentUser, this.AwardItemToItemUser);
            base.OnEnterUseInteractable();
        }
        else
        {
            // Instant use awards right after the base use starts, with no confirmation step.
            base.OnEnterUseInteractable();
            this.AwardItemToItemUser();
        }
    }

    protected override void OnExitUseInteractable()
    {
        base.OnExitUseInteractable();
    }

    protected override void OnValidate()
    {
        base.OnValidate();

        if (this.rewardToGive != null)
        {
            if (this.itemRenderer != null)
            {
                this.itemRenderer.sprite = rewardToGive.WorldSprite;
            }

            // Each validation overwrites the cost amount with the reward's default scrap price, so
            // manual edits to the amount do not survive.
            this.InteractCost.Amount = this.rewardToGive.DefaultPriceInScrap;
        }
    }

    private void SetupInteractableForItem(Reward reward)
    {
        // The cost is always in scrap, whatever the reward.
        var cost = new CurrencyAmount(Singleton<ItemLibrary>.Instance.Currencies.Scrap, reward.DefaultPriceInScrap);
        this.SetupInteractableForItem(reward, cost);
    }

    private void SetupInteractableForItem(Reward reward, CurrencyAmount cost)
    {
        this.rewardToGive = reward;
        if (this.itemRenderer != null)
        {
            this.itemRenderer.sprite = reward.WorldSprite;
        }

        this.InteractCost = cost;
    }

    private void AwardItemToItemUser()
    {
        var inventoryUser = this.CurrentUser.GetComponent<InventoryUser>();

        // Set the item token returned by the reward we're adding to the inventory as 'seen' so it won't 'pop'
        // when we enter the inventory.
        var saveData = Singleton<ApplicationManager>.Instance.CurrentSaveGameData;
        saveData.SetRewardSeen(this.rewardToGive, false);

        // Award the item to inventory
        inventoryUser.Inventory.AddReward(this.rewardToGive);

        // Despawn this item to sell once awarded
        var pickup = this.GetComponent<Pickup>();
        pickup.SendMsg(default(Die));

        // Subscribers are told only after the reward is in the inventory and the pickup has been
        // sent Die.
        this.RewardPurchased?.Invoke(this.rewardToGive);
    }
}
