/*
 * Lets a player spend Sparklite to unlock or upgrade one town building, which is chosen by
 * buildingToUpgrade. InitializeInteractableForUpgrade reads that building's TownUpgrade from the
 * TownLevelManager and sets the cost, the prompt and the display info. Using the interactable
 * opens the HUD purchase dialog and hands it AwardUpgrade as a callback. AwardUpgrade plays a
 * sound, reports the payment to the TownLevelManager, and then initializes again so that the next
 * tier's cost and prompt are shown. The interactable stays usable only while the upgrade exists
 * and is not maxed out.
 */
using MelbeTiaGames.StateMachine;
using MelbeTiaGames.Tools;
using MelbeTiaGames.Sparklite.UI;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Town building sparklite interactable that lets the player unlock and upgrade certain buildings.
/// </summary>
public sealed class TownBuildingSparkliteInteractable : Interactable
{
    [Header("Town Building Sparklite Interactable")]

    [SerializeField]
    [Tooltip("The Town building to unlock/upgrade.")]
    private TownUpgrade.ID buildingToUpgrade;

    [SerializeField]
    [Tooltip("SoundEffect to play when this socket is purchased.")]
    private SoundEffect purchaseSFX;

    [SerializeField]
    [Tooltip("Hides the description popup")]
    private bool hidePromptDescription = true;

    [SerializeField]
    [Tooltip("Prompt to use when initially unlocking.")]
    private GameStringInfo unlockPrompt;

    [SerializeField]
    [Tooltip("Prompt to use when upgrading.")]
    private GameStringInfo upgradePrompt;

    [SerializeField]
    [Tooltip("Prompt to use when locking-out for a demo.")]
    private GameStringInfo notAvailableInDemoPrompt;

    [SerializeField]
    [Tooltip("Interact display info per tier.")]
    private Interactable.DisplayInformation[] tierDisplayInfo;

    // Stored per-tier.
    private Interactable.DisplayInformation displayInfoForCurrentTier;

    #region Interactable Oveeride
    public override Interactable.DisplayInformation DisplayInfo
    {
        get
        {
            return this.displayInfoForCurrentTier;
        }
    }

    protected override bool IsInstantUse
    {
        get
        {
            return false;   // All socket usage should be through a UI.
        }
    }
    #endregion


    /// <summary>
    /// Returns false when there is no TownLevelManager, when the building has no TownUpgrade, or
    /// when it has reached its last tier. Once it is maxed out, it can no longer be used.
    /// </summary>
    public override bool IsUsable()
    {
        // A null LevelManager.Instance stays null through this cast and is handled by the check
        // below.
        TownLevelManager townLevel = (TownLevelManager)LevelManager.Instance;

        if (townLevel != null)
        {
            TownUpgrade upgrade = townLevel.GetTownUpgradeByID(this.buildingToUpgrade);

            if ((upgrade != null) && !upgrade.IsMaxedOut)
            {
                return true;
            }
        }

        return false;
    }

    public override bool IsUserEligible(InteractableUser user)
    {
        if (!base.IsUserEligible(user))
        {
            return false;
        }

        // Make sure the CurrentUser has a Sparklite representation.
        var inventoryUser = user.GetComponent<InventoryUser>();        
        return inventoryUser != null;
    }

    /// <summary>
    /// Updates this interactable's data based on the TownUpgradeDatas.
    /// </summary>
    /// <remarks>
    /// Handles situations like:
    ///     - upgrade is maxed out
    ///     - cost changes
    ///     - levels up (cost reducing)
    /// </remarks>
    public void InitializeInteractableForUpgrade()
    {
        TownLevelManager townLevel = (TownLevelManager)LevelManager.Instance;
        TownUpgrade townUpgrade = townLevel.GetTownUpgradeByID(this.buildingToUpgrade);

        if (townUpgrade == null)
        {
            return;
        }

        // The cost is read fresh on every call, so after a purchase the price follows the new
        // tier.
        this.InteractCost = townUpgrade.CostForNextTier;

        GameStringInfo promptText = GameStringInfo.Empty;

        // Sorry, I basically didn't acknowledge the architecture here.
        // This is hard-encoding that the one locked-out building is the Saloon.
        if (this.buildingToUpgrade == TownUpgrade.ID.Saloon)
        {
            promptText = this.notAvailableInDemoPrompt;
            // Nothing in this class clears this flag again, so the building stays unpurchasable
            // here.
            this.IsUnpurchasable = true;
        }
        else
        {
            // The unlock state comes from the save data: an unlocked building shows the upgrade
            // prompt, and a locked one shows the unlock prompt.
            if (ApplicationManager.Instance.CurrentSaveGameData.IsTownUpgradeUnlocked(this.buildingToUpgrade))
            {
                promptText = this.upgradePrompt;
            }
            else
            {
                promptText = this.unlockPrompt;
            }
        }

        this.InteractPrompt = promptText;

        if (this.hidePromptDescription)
        {
            Interactable.DisplayInformation emptyInfo = default(Interactable.DisplayInformation);
            this.displayInfoForCurrentTier = emptyInfo;
        }
        else
        {
            // The level is clamped to the last array entry. For example, UpgradeLevel 4 with three
            // entries gives Min(4, 2) = 2, so higher levels reuse the final entry.
            int tierIndex = Mathf.Min(townLevel.GetTownUpgradeByID(this.buildingToUpgrade).UpgradeLevel, this.tierDisplayInfo.Length - 1);
            this.displayInfoForCurrentTier = this.tierDisplayInfo[tierIndex];
        }
    }

    protected override void OnEnterUseInteractable()
    {
        HUD hud = LevelManager.Instance.SpawnedHUD as HUD;
        if (hud != null)
        {
            // AwardUpgrade is passed as a callback. It is the only route in this class to
            // OnSparklitePaidToTown, so this call is where any purchase starts.
            hud.ShowPurchaseDialog(this, this.CurrentUser, this.AwardUpgrade);
        }

        base.OnEnterUseInteractable();
    }

    protected override void OnExitUseInteractable()
    {
        base.OnExitUseInteractable();
    }

    /// <summary>
    /// Runs as the purchase-dialog callback. The sound is played only when purchaseSFX is set and a
    /// root WorldObject is found.
    /// </summary>
    private void AwardUpgrade()
    {
        // Play a SFX on purchase.
        if (this.purchaseSFX != null)
        {
            WorldObject rootWorldObject = this.gameObject.GetRootWorldObject();
            if (rootWorldObject != null)
            {
                Singleton<SoundManager>.Instance.PlaySoundOn(this.purchaseSFX, rootWorldObject, NodeID.Root);
            }
        }

        TownLevelManager townLevelManager = (TownLevelManager)LevelManager.Instance;
        townLevelManager.OnSparklitePaidToTown(this.buildingToUpgrade);

        // Reset interactable after upgrade.
        this.InitializeInteractableForUpgrade();
    }
}
