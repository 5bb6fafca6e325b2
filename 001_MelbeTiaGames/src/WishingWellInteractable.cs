/*
 * Runs a hero's use of the wishing well. Opening the interactable shows a parts dialog whose
 * buttons are hooked up here. Each submitted part moves from the user's inventory into the well's
 * list and starts a 2-second processing timer with a shake and a sound. When that timer's
 * completion message arrives through SendMsg, the attempt is resolved: with more than one part in
 * the well, a gadget reward is given and the well is emptied; otherwise the parts stay and steam
 * appears. Closing the dialog ends use, and the exit handler removes the listeners and drops the
 * dialog.
 */
using System.Collections.Generic;
using DG.Tweening;
using MelbeTiaGames.Sparklite.UI;
using MelbeTiaGames.StateMachine;
using MelbeTiaGames.Tools;
using Rewired;
using UnityEngine;
using UnityEngine.Events;

public partial class WishingWellInteractable : Interactable
{
    /// <summary>
    /// Shared by StartProcessing, which starts the timer, and Handle, which compares the completed
    /// timer's id against this value.
    /// </summary>
    private static class TimerIDs
    {
        public const string ProcessingTime = "ProcessingTime";
    }

    /// <summary>
    /// This is static, so one dispatcher serves every well. SendMsg passes the receiving well in,
    /// so the handler acts on the right instance.
    /// </summary>
    private static MessageDispatcher<WishingWellInteractable> dispatcher = new MessageDispatcher<WishingWellInteractable>();

    [Header("Wishing Well")]
    [SerializeField, BackingFieldTooltip]
    [NotNull]
    private Node outputNode;

    [SerializeField, NotNull, Tooltip("Steam FX to output after dumping parts in.")]
    private FX steamFX;

    [SerializeField, Tooltip("The SoundEffect to play when the invention machine is processing.")]
    private SoundEffect inventProcessingSFX;

    [SerializeField, Tooltip("The SoundEffect to play when invention succeeds.")]
    private SoundEffect inventSuccessSFX;

    [SerializeField, Tooltip("The SoundEffect to play when invention fails.")]
    private SoundEffect inventFailSFX;

    [SerializeField, NotNull, Tooltip("Shakes on invent")]
    private DOTweenAnimation inventShakeTween;

    [SerializeField]
    private UnityEvent onInventFail;

    [SerializeField]
    private UnityEvent onInventSucceed;

    private bool isInUse = false;
    private PartsDialog partsDialog;

    /// <summary>
    /// Counts the parts put in since the last success. RollForGear reads this count to decide the
    /// outcome.
    /// </summary>
    public int PartCountInWell
    {
        get
        {
            return this.partsContributedToInvention == null ? 0 : this.partsContributedToInvention.Count;
        }
    }

    public NotificationListeners NotificationListeners { get; private set; }

	protected override bool IsInstantUse { get { return false; } }

    public override bool IsUsable()
    {
        return !isInUse;
    }

	/// <summary>
	/// Messages the dispatcher does not handle fall back to the base class, so only message types
	/// with a handler here are intercepted.
	/// </summary>
	public override void SendMsg<T>(T msg)
	{
		if (!dispatcher.Dispatch(this, msg))
		{
			base.SendMsg(msg);
		}
	}

    /// <summary>
    /// The timer message always reaches the base class first. Only the processing timer then stops
    /// the shake, resolves the attempt and ends use.
    /// </summary>
    private void Handle(CommonMessages.TimerCompleted timerCompleted)
    {
        base.SendMsg(timerCompleted);
        if (timerCompleted.TimerId == TimerIDs.ProcessingTime)
        {
            this.inventShakeTween.DOPause();
            this.AttemptInvention();
            this.StopUsing();
        }
    }

    public override bool IsUserEligible(InteractableUser user)
    {
        // Only heroes can invent at wishing wells.
        if (user.GetComponent<Hero>() == null)
        {
            return false;
        }

        return true;
    }

    protected override void Initialize()
    {
        base.Initialize();

        this.NotificationListeners = new NotificationListeners();
    }

    /// <summary>
    /// The dialog reference is kept so that OnExitUseInteractable can remove the same listeners it
    /// adds here.
    /// </summary>
    protected override void OnEnterUseInteractable()
    {
        base.OnEnterUseInteractable();

        this.partsDialog = (PartsDialog)Singleton<ApplicationManager>.Instance.PartsDialogPrefab.ShowOnCamera(
            Com.LuisPedroFonseca.ProCamera2D.ProCamera2D.Instance.GameCamera,
            Player.FromGameObject(this.CurrentUser.gameObject),
            null);
        this.SubscribeToMenuEvents(this.partsDialog);
    }

    protected override void OnExitUseInteractable()
    {
        base.OnExitUseInteractable();

        this.UnsubscribeFromMenuEvents(this.partsDialog);
        this.isInUse = false;
        // Dropping the reference means the next entry creates and subscribes a fresh dialog.
        this.partsDialog = null;
    }

    private void SubscribeToMenuEvents(PartsDialog partsDialog)
    {
        partsDialog.OnCancelClicked.AddListener(this.HandleInventionClosed);
        partsDialog.OnSubmitClicked.AddListener(this.HandleContributionClicked);
    }

    private void UnsubscribeFromMenuEvents(PartsDialog partsDialog)
    {
        partsDialog.OnCancelClicked.RemoveListener(this.HandleInventionClosed);
        partsDialog.OnSubmitClicked.RemoveListener(this.HandleContributionClicked);
    }

    /// <summary>
    /// Each submit moves one part into the well, tells listeners the count changed, and starts a
    /// new processing run.
    /// </summary>
    private void HandleContributionClicked(Part partToContribute)
    {
		ContributePartIntoMachine (partToContribute);
		NotificationListeners.SendMessageToAll (new Notify.PartCountAltered());
		StartProcessing ();
    }

    private void HandleInventionClosed()
    {
        this.StopUsing();
    }

    private void StartProcessing ()
	{
		Timers.StartTimer (TimerIDs.ProcessingTime, 2f);
		inventShakeTween.DOPlay ();

		if (inventProcessingSFX != null)
		{
			// The processing sound is placed at this object's Node, and it is skipped when there
			// is no Node.
			Node node = this.GetComponent<Node> ();
			if(node != null)
			{
				SoundManager soundManager = Singleton<SoundManager>.Instance;
				soundManager.PlaySoundAt (this.inventProcessingSFX, node.TopDownPosition);
			}
		}
	}

	private void AttemptInvention()
    {
		// On failure the parts stay in the well, so later contributions add to them. The
		// success-only notification reports the count dropping to 0.
		Reward reward = RollForGear ();
		if (reward != null) 
		{
			RewardItemToPlayer(reward);
			ClearMachine ();
			NotificationListeners.SendMessageToAll (new Notify.PartCountAltered());

			if (onInventSucceed != null) 
			{
				onInventSucceed.Invoke ();
			}

			if (inventSuccessSFX != null) 
			{
				Node node = this.GetComponent<Node> ();
				if (node != null) 
				{
					SoundManager soundManager = Singleton<SoundManager>.Instance;
					soundManager.PlaySoundAt (this.inventSuccessSFX, node.TopDownPosition);
				}
			}
		} 
		else 
		{
			Instantiate (steamFX, outputNode.TopDownPosition.GameSpaceVector, Quaternion.identity);
			if (onInventFail != null) 
			{
				onInventFail.Invoke ();
			}

			if (inventFailSFX != null) 
			{
				Node node = this.GetComponent<Node> ();
				if (node != null) 
				{
					SoundManager soundManager = Singleton<SoundManager>.Instance;
					soundManager.PlaySoundAt (this.inventFailSFX, node.TopDownPosition);
				}
			}
		}
    }

	/// <summary>
	/// Worked example: after one submit the count is 1, so the result is null and the attempt
	/// fails. After a second submit the count is 2, so the MineDispenser gadget data comes back
	/// whatever parts were given.
	/// </summary>
	private Reward RollForGear()
	{
		// Super lame if statement, less than or equal to 1 means no items can be invented
		if (PartCountInWell <= 1) 
		{
			return null;
		}
			
		return Singleton<ItemLibrary>.Instance.GetGadgetData (GadgetID.MineDispenser);
	}

	private void RewardItemToPlayer(Reward reward)
	{
		// The user must carry an InventoryUser, and the reward is added to its inventory.
		InventoryUser inventoryUser = CurrentUser.GetExpectedComponent<InventoryUser>();
		inventoryUser.Inventory.AddReward (reward);
	}

	private void ClearMachine()
	{
		partsContributedToInvention.Clear ();
	}

	/// <summary>
	/// Persists across attempts. Failed attempts leave it as is, and ClearMachine empties it only
	/// after a success.
	/// </summary>
	List<Part> partsContributedToInvention = new List<Part>();
	private void ContributePartIntoMachine(Part partToContribute)
	{
		InventoryUser inventoryUser = CurrentUser.GetExpectedComponent<InventoryUser>();
		inventoryUser.Inventory.RemovePart (partToContribute);

		partsContributedToInvention.Add (partToContribute);
	}
}
