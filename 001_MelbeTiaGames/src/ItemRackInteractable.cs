/*
 * Lets a hero take an item from a rack into their inventory and later put it back, with
 * itemIsInRack flipping on each use and deciding the sprite, the prompt and who is eligible. An
 * OnOffSwitch on the same object, if present, sets the starting state and is told TurnOff on
 * taking and TurnOn on returning. When rewardToGiveOnReturningItem is set, returning starts a
 * timed sequence: the item fades in over 2 seconds, particles start at 2 seconds, the force field
 * at 4 seconds, and the permanent reward is given at 4.75 seconds. Only after that does the use
 * end.
 */
using System;
using DG.Tweening;
using MelbeTiaGames.Tools;
using UnityEngine;

/// <summary>
/// The ItemRack interactable lets the hero remove an Item from a pedestal
/// and keep it. When the item is removed, the pedestal empties and
/// cannot be interacted with any more.
/// </summary>
public sealed class ItemRackInteractable : Interactable
{
    /// <summary>
    /// Starts true, but LateInitialize overwrites it with the switch's StartsOn value when an
    /// OnOffSwitch is present.
    /// </summary>
    private bool itemIsInRack = true;

    [Header("Item Rack")]

    [SerializeField]
    [Tooltip("The SpriteRenderer that displays the item. Null will draw nothing.")]
    private SpriteRenderer itemRenderer;

    [NotNull]
    [SerializeField]
    [Tooltip("The reward that will be acquired and taken when used.")]
    private InventionData rewardToGiveAndTake;

    [NotNull]
    [SerializeField]
    private GameStringInfo interactPromptForTake;

    [NotNull]
    [SerializeField]
    private GameStringInfo interactPromptForReplace;

    [SerializeField]
    [Tooltip("The reward to give them permanently if they return the item.")]
    private Reward rewardToGiveOnReturningItem;

    [SerializeField]
    [Tooltip("The SoundEffect to play when this ItemRack is used for taking an Item.")]
    private SoundEffect interactSFXOnTake;

    [SerializeField]
    [Tooltip("The SoundEffect to play when this ItemRack is used for putting an Item back.")]
    private SoundEffect interactSFXOnGive;

    [SerializeField]
    [Tooltip("The 'epiphany' SoundEffect to play when placing the Item back onto the rack.")]
    private SoundEffect epiphanySFX;

    [SerializeField]
    private ParticleSystem particles;

    [SerializeField]
    private ParticleSystemForceField forceField;

    /// <summary>
    /// Raised only from GivePermaReward, after the permanent reward has been added to the user's
    /// inventory.
    /// </summary>
    public event Action ItemAwarded;

    public override DisplayInformation DisplayInfo
    {
        get
        {
            // While the item sits in the rack, each null field of the base info is filled from the
            // reward. For example, a base info with a null Icon shows the reward's WorldSprite
            // instead.
            if (this.itemIsInRack)
            {
                var baseInfo = base.DisplayInfo;
                var icon = baseInfo.Icon != null ? baseInfo.Icon : this.RewardToGiveAndTake.WorldSprite;
                var name = baseInfo.Name != null ? baseInfo.Name : this.RewardToGiveAndTake.DisplayName;
                var desc = baseInfo.Description != null ? baseInfo.Description : this.RewardToGiveAndTake.DescriptionText;
                return new DisplayInformation(icon, name, desc);
            }

            return base.DisplayInfo;
        }
    }

    public InventionData RewardToGiveAndTake
    {
        get { return this.rewardToGiveAndTake; }
    }

    /// <summary>
    /// Use is instant only when returning gives nothing. Otherwise the use stays open so the
    /// delayed return sequence can finish, and GivePermaReward then ends it with StopUsing.
    /// </summary>
    protected override bool IsInstantUse
    {
        get { return this.rewardToGiveOnReturningItem == null; }
    }

    public override bool IsUsable()
    {
        return true;
    }

    public override bool IsUserEligible(InteractableUser user)
    {
        if (!base.IsUserEligible(user))
        {
            return false;
        }

        // Users without an InventoryUser are excluded, because SetItemInRack reads the current
        // user's inventory without a null check.
        InventoryUser inventoryUser = user.GetComponent<InventoryUser>();
        if (inventoryUser == null)
        {
            return false;
        }

        // Taking needs the item in the rack. Returning needs the user to already hold the reward.
        return this.itemIsInRack || inventoryUser.Inventory.HasReward(this.rewardToGiveAndTake);
    }

    protected override void LateInitialize()
    {
        base.LateInitialize();

        OnOffSwitch onOffSwitch = this.GetComponent<OnOffSwitch>();
        if (onOffSwitch != null)
        {
            // A switch that starts on means the item starts in the rack.
            this.itemIsInRack = onOffSwitch.StartsOn;
            this.RefreshItemRack();
        }
    }

    protected override void Reset()
    {
        base.Reset();

        // Runs in the editor on Reset and only fills the renderer when none is assigned.
        if (this.itemRenderer == null)
        {
            this.itemRenderer = this.GetComponentInChildren<SpriteRenderer>();
        }
    }

    protected override void OnEnterUseInteractable()
    {
        base.OnEnterUseInteractable();

        InventoryUser user = this.CurrentUser.GetComponent<InventoryUser>();
        // Each use flips the state: a full rack is emptied into the user's inventory, and an empty
        // rack is refilled from it.
        if (this.itemIsInRack)
        {
            this.SetItemInRack(false);

            if (this.interactSFXOnTake != null)
            {
                Singleton<SoundManager>.Instance.PlaySoundOn(
                    this.interactSFXOnTake, 
                    this.GetExpectedComponent<WorldObject>(),
                    NodeID.Root);
            }
        }
        else
        {
            this.SetItemInRack(true); 
            if (this.interactSFXOnGive != null)
            {
                Singleton<SoundManager>.Instance.PlaySoundOn(
                    this.interactSFXOnGive, 
                    this.GetExpectedComponent<WorldObject>(),
                    NodeID.Root);
            }
        }
    }

    protected override void OnExitUseInteractable()
    {
        base.OnExitUseInteractable();
    }

    /// <summary>
    /// Moves the reward between the user's inventory and the rack, tells the switch about the
    /// change, then stores the new state and refreshes the sprite and prompt. Returning a full
    /// rack's item is what starts the delayed perma-reward sequence.
    /// </summary>
    private void SetItemInRack(bool itemInRack)
    {
        InventoryUser user = this.CurrentUser.GetComponent<InventoryUser>();
        if (itemInRack)
        {
            user.Inventory.RemoveReward(this.RewardToGiveAndTake);

            var switchInteractable = this.GetComponent<OnOffSwitch>();
            // The null-conditional call lets racks without an OnOffSwitch work.
            switchInteractable?.SendMsg(new OnOffSwitch.Messages.TurnOn());

            // If this item rack gives something on putting it back, then we disable calling the switch,
            // since there isn't generally a reason to take the item and put it back simply to trigger
            // things that are connected to the switch.
            if (this.rewardToGiveOnReturningItem != null)
            {
                // After an item is returned for a permanent reward, the trigger is turned off so
                // the rack can't be used again. In this case the switch receives TurnOn and then
                // TurnOff within the same call.
                this.SetInteractTriggerEnabled(false);
                switchInteractable?.SendMsg(new OnOffSwitch.Messages.TurnOff());

                if (this.epiphanySFX != null)
                {
                    Singleton<SoundManager>.Instance.PlaySoundOn(this.epiphanySFX, switchInteractable, NodeID.Root);
                }
                
                // Spawn an FX for the Item returning.
                // The animation pauses on a single frame for the FX, and then destroys itself.
                // FX should be defined in the Interactable per Item, so that we can change up the
                // color based on the object.
                this.itemRenderer.color = Color.clear;
                // The item is made fully transparent on the line above, then tweened to this color
                // over 2 seconds.
                this.itemRenderer.DOColor (new Color32(30, 244, 210, 255), 2f);
                // These methods are invoked by name after the given delays in seconds, so renaming
                // any of them breaks the sequence without a compile error. Their order is 2, then
                // 4, then 4.75.
                this.Invoke("ActivateParticles", 2f);
                this.Invoke("ActivateForceField", 4f);
                this.Invoke("GivePermaReward", 4.75f);
            }
        }
        else
        {
            user.Inventory.AddReward(this.RewardToGiveAndTake);

            var switchInteractable = this.GetComponent<OnOffSwitch>();
            switchInteractable?.SendMsg(new OnOffSwitch.Messages.TurnOff());
        }

        this.itemIsInRack = itemInRack;
        this.RefreshItemRack();
    }

    private void ActivateParticles()
    {
        // At the 2-second mark the item sprite is removed and the particles take its place.
        this.itemRenderer.sprite = null;
        this.particles.gameObject.SetActive(true);
    }

    private void ActivateForceField()
    {
        // The user's CenterOfMass node is found through its WorldObject. The force field is moved
        // there, after the particles' velocity limit, drag and dampen are turned off.
        Node com = CurrentUser.GetComponent<WorldObject>().FindNodeByID(NodeID.CenterOfMass);
        var limitVelocity = particles.limitVelocityOverLifetime;
        limitVelocity.enabled = false;
        limitVelocity.drag = 0;
        limitVelocity.dampen = 0;

        this.forceField.transform.position = com.transform.position;
        this.forceField.gameObject.SetActive(true);
    }

    private void GivePermaReward()
    {
        this.CurrentUser.GetComponent<InventoryUser>().Inventory.AddReward(this.rewardToGiveOnReturningItem);

        if (this.ItemAwarded != null)
        {
            this.ItemAwarded();
        }

        // This ends the use that stayed open because IsInstantUse is false when a return reward
        // exists.
        this.StopUsing();
    }

    private void EndInteract()
    {
        this.StopUsing();
    }

    private void RefreshItemRack()
    {
        if (this.itemRenderer != null)
        {
            // The reward's sprite shows only while the item is in the rack. The prompt also
            // switches between take and replace.
            this.itemRenderer.sprite = this.itemIsInRack ? this.rewardToGiveAndTake.WorldSprite : null;
        }

        this.InteractPrompt = this.itemIsInRack ? this.interactPromptForTake : this.interactPromptForReplace;
    }

    protected override void OnValidate()
    {
        base.OnValidate();
        
        if (this.rewardToGiveAndTake != null && this.itemRenderer != null)
        {
            // Editor-time preview, so the rack shows its reward's sprite while it is being set up.
            this.itemRenderer.sprite = this.rewardToGiveAndTake.WorldSprite;
        }
    }
}
