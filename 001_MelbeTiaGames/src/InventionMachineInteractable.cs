using System.Linq;
using DG.Tweening;
using Com.LuisPedroFonseca.ProCamera2D;
using UnityEngine;
using MelbeTiaGames.Sparklite.UI;
using MelbeTiaGames.Tools;
using MelbeTiaGames.StateMachine;

/// <summary>
/// The 'Invent machine' is just a Station image that when used, opens up
/// the SchematicsMenu.
/// </summary>
public class InventionMachineInteractable : Interactable
{
    [Header("Invention Machine")]
    [SerializeField]
    [BackingFieldTooltip]
    private Reward assignedReward;

    [NotNull]
    [SerializeField]
    [Tooltip("")]
    private SpriteRenderer itemSpriteRenderer;

    [SerializeField]
    [Tooltip("Prompt to use when tinkering.")]
    private GameStringInfo tinkerPrompt;

    private static MessageDispatcher<InventionMachineInteractable> dispatcher = new MessageDispatcher<InventionMachineInteractable>();
    private bool isInUse;
    private UIDialog inventionDialog;

    public Reward AssignedReward
    {
        get { return this.assignedReward; }
        set 
        { 
            this.assignedReward = value;
            this.OnAssignedRewardChanged();
        }
    }

    public int SaveGameWorkbenchIndex { get; set; }

    protected override bool IsInstantUse
    {
        get { return false; }
    }
    
    /// <summary>
    /// Unusable while the dialog is open or once a reward has been invented, so each bench invents
    /// at most once.
    /// </summary>
    public override bool IsUsable()
    {
        if (this.isInUse)
        {
            return false;
        }

        if (this.AssignedReward != null)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Messages this class handles go to its own Handle methods; everything else falls through to
    /// the base.
    /// </summary>
    public override void SendMsg<T>(T msg)
    {
        if (!dispatcher.Dispatch(this, msg)) {
            base.SendMsg(msg);
        }
    }

    private void Handle(MelbeTiaGames.Sparklite.UI.UIDialog.Notify.Closed closed)
    {
        this.HandleInventionClosed();

        // Pass the message along to the callback original creator.
        // Used by the Tutorial so they know when the player closed the invention UI
        base.SendMsg(closed);
    }

    private void Handle(InventionSchematicsMenu.Notify.ItemInvented msg)
    {
        // We are caching the reward locally rather than having it serialized on
        // the SaveGame data, since we invent a single item and in the future we might
        // be inventing a variable # of items.
        this.AssignedReward = msg.Schematic;

        var saveGame = Singleton<ApplicationManager>.Instance.CurrentSaveGameData;
        // Stored at this bench's save slot index so the reward is restored to the same bench on
        // load.
        saveGame.SetWorkbenchRewardAt(this.AssignedReward, this.SaveGameWorkbenchIndex);

        this.TryAwardInventAGadgetAchievement(msg.InventedItem);
    }

    public override bool IsUserEligible(InteractableUser user)
    {
        if (user.GetComponent<Hero>() == null)
        {
            return false;
        }

        return true;
    }

    // The view is setup during Initialize() and doesn't have update() called.
    // We can setup the appearance here, so that it is correct on load.
    protected override void LateInitialize()
    {
        base.LateInitialize();
        // Applies the loaded reward's sprite, cost and prompt once initialization is done.
        this.OnAssignedRewardChanged();
    }

    protected override void OnEnterUseInteractable()
    {
        base.OnEnterUseInteractable();

        this.inventionDialog = (InventionSchematicsMenu)Singleton<ApplicationManager>.Instance.InventionMenuPrefab
            .ShowOnCamera(
                ProCamera2D.Instance.GameCamera, 
                Player.FromGameObject(this.CurrentUser.gameObject),
                null);
        
        // Registers for the dialog's Closed and ItemInvented notifications; removed again on exit.
        this.inventionDialog.NotificationListeners.AddListener(this);
        
        this.isInUse = true;
    }

    protected override void OnExitUseInteractable()
    {
        if (this.inventionDialog != null)
        {
            // Listener is removed before base cleanup so no further dialog notifications reach
            // this object.
            this.inventionDialog.NotificationListeners.RemoveListener(this);
        }

        base.OnExitUseInteractable();

        this.isInUse = false;
        this.inventionDialog = null;
    }

    private void HandleInventionClosed()
    {
        this.StopUsing();
    }

    private void OnAssignedRewardChanged()
    {
        this.itemSpriteRenderer.sprite = this.assignedReward?.WorldSprite;

        // Once a reward is assigned, the bench switches to a paid tinker prompt costing 10 of the
        // ShinyPiece currency; clearing the reward does not undo this.
        if (this.AssignedReward != null)
        {
            this.IsUnpurchasable = true;
            this.InteractCost = new CurrencyAmount(Singleton<ItemLibrary>.Instance.Currencies.ShinyPiece, 10);
            this.InteractPrompt = this.tinkerPrompt;
        }
    }

    private void TryAwardInventAGadgetAchievement(Reward inventedReward)
    {
        // Check if we have already gotten this achievement.
        var data = Singleton<ApplicationManager>.Instance.GlobalAchievementData.InventionAchievementData;
        var achievement = data.InventAnInventionAchievement;
        // Returns early if the achievement was already awarded, so it is granted at most once.
        if (Player.Primary.User.Achievements.HasAwarded(achievement))
        {
            return;
        }

        // We need to check if the invented item is one that qualifies for this achievement.
        bool inventedIsQualifiying = data.QualifyingInventions.Contains(inventedReward);
        if (inventedIsQualifiying)
        {
            Player.Primary.User.Achievements.Award(achievement);
        }
    }
}
