/*
 * Runs a chest as a small state machine that goes from Initialize to Locked or Opened, and from
 * Locked to Opened either directly or through an animated Opening state. Open messages drive it:
 * Unlock sends one without fast-forward, and an Open that arrives before initialization finishes
 * is only remembered, later jumping straight to Opened. Entering Opening raises the opened
 * UnityEvent and the ChestOpened event and raises the item sprite; the direct paths to Opened skip
 * all of that. Reward, loot and reward-source data live on a LootDropper component on the same
 * GameObject, and GiveRewardToInventoryUser is a separate call that grants the reward and records
 * it in the save.
 */
using System;
using BitStrap;
using DG.Tweening;
using MelbeTiaGames.Tools;
using MelbeTiaGames.StateMachine;
using UnityEngine;
using UnityEngine.Events;

public partial class TreasureChest : WorldObject
{
    /// <summary>
    /// Explicit save key; when it is empty, RoomRelativeChestSaveGameKey builds one from the
    /// position.
    /// </summary>
    [Header("TreasureChest")]
    [SerializeField]
    private string chestSaveGameKey;

    [SerializeField]
    [BackingFieldTooltip]
    private Node itemNode;

    [SerializeField]
    [Tooltip("Flag the chest to only act like it's giving a reward, but not actually touch their Inventory. Originally used for Skulls in MontyHaul.")]
    private bool spoofReward;

    [SerializeField]
    private UnityEvent opened;

    /// <summary>
    /// Set by an Open that arrives in the Initialize state, and read once when initialization
    /// completes to choose Opened over Locked.
    /// </summary>
    private bool wasToldToOpenDuringInit;
    private bool isOpen;
    /// <summary>
    /// Filled lazily by the LootDropper property; Unity's null check makes it fetch again if the
    /// component is destroyed.
    /// </summary>
    private LootDropper cachedLootDropper;

    public enum DesiredLoot
    {
        None,
        Loot,
        Reward,
    }

    /// <summary>
    /// Raised only on entering Opening, so fast-forwarded opens and opens during initialization do
    /// not raise it, and the same holds for the opened UnityEvent.
    /// </summary>
    public event Action<TreasureChest> ChestOpened;

    public bool IsOpen
    {
        get { return this.isOpen; }
        private set { this.isOpen = value; }
    }

    /// <summary>
    /// Gets the item node, the reward or loot can spawn it.
    /// </summary>
    /// <value>The item node.</value>
    public Node ItemNode
    {
        get { return this.itemNode; }
    }

    /// <summary>
    /// Reward, Loot and RewardSourceID all go through the LootDropper; without one, the getters
    /// return null and the setters do nothing.
    /// </summary>
    public Reward Reward
    {
        get
        {
            if (this.LootDropper != null)
            {
                return this.LootDropper.Reward;
            }

            return null;
        }

        set
        {
            if (this.LootDropper != null)
            {
                this.LootDropper.Reward = value;
            }
        }
    }

    /// <summary>
    /// Gets whether or not the chest has a Reward
    /// </summary>
    /// <value><c>true</c> if has reward; otherwise, <c>false</c>.</value>
    public bool HasReward
    {
        // True only when a LootDropper exists and holds a reward; this gates both granting the
        // reward and the item display tween.
        get
        {
            LootDropper lootDropper = this.GetComponent<LootDropper>();
            return lootDropper != null && lootDropper.Reward != null;
        }
    }

    public LootInfo Loot
    {
        get
        {
            if (this.LootDropper != null)
            {
                return this.LootDropper.Loot;
            }

            return null;
        }

        set
        {
            if (this.LootDropper != null)
            {
                this.LootDropper.Loot = value;
            }
        }
    }

    public UnityEvent Opened
    {
        get
        {
            // Created on first access, so listeners can be added from code even when none was
            // serialized.
            if (this.opened == null)
            {
                this.opened = new UnityEvent();
            }

            return this.opened;
        }
    }

    public string RoomRelativeChestSaveGameKey
    {
        get
        {
            if (!string.IsNullOrEmpty(this.chestSaveGameKey))
            {
                return this.chestSaveGameKey;
            }
            else
            {
                // Fallback key built from the rounded world position: a chest at (12.6, -3.4) gets
                // 13_-3. Two chests whose positions round to the same pair share a key.
                return Mathf.RoundToInt(this.transform.position.x) + "_" + Mathf.RoundToInt(this.transform.position.y);
            }
        }
    }

    public RewardSourceID RewardSourceID
    {
    	get
    	{
            if (this.LootDropper == null)
            {
                return null;
            }

            return this.LootDropper.RewardSourceID;
    	}

    	set
    	{
            if (this.LootDropper != null)
            {
                this.LootDropper.RewardSourceID = value;
            }
    	}
    }

    public bool SpoofReward
    {
        get { return this.spoofReward; }
        set { this.spoofReward = value; }
    }

    private LootDropper LootDropper
    {
        get
        {
            if (this.cachedLootDropper == null)
            {
                this.cachedLootDropper = this.GetComponent<LootDropper>();
            }

            return this.cachedLootDropper;
        }
    }

    /// <summary>
    /// Unlock the chest, causing Anim, Tween, and other related effects.
    /// </summary>
    [Button]
    public void Unlock()
    {
        // FastForward is false here, so a locked chest takes the animated Opening path.
        this.SendMsg(new Messages.Open());
    }

    /// <summary>
    /// Works apart from the state machine and IsOpen. Spoofed chests and chests without a reward
    /// grant nothing; otherwise the reward goes to the recipient and, when a RewardSourceID is set,
    /// the save records it as acquired.
    /// </summary>
    public void GiveRewardToInventoryUser(InventoryUser recipient)
    {
        if (this.HasReward)
        {
            if (!this.SpoofReward)
            {
                this.LootDropper.GiveRewardToInventoryUser(recipient);

                SaveGameData currentData = Singleton<ApplicationManager>.Instance.CurrentSaveGameData;

                if (this.LootDropper.RewardSourceID != null)
                {
                    currentData.SetGlobalRewardAcquired(this.LootDropper.RewardSourceID, true);
                }
            }
        }
    }

    protected override void Initialize()
    {
        base.Initialize();
        // Requires itemNode to have an active SpriteRenderer among its children, otherwise this
        // throws; the sorting layer is set by its numeric ID.
        ItemNode.GetComponentInChildren<SpriteRenderer>().sortingLayerID = -1089810181;
    }

    // update item's local y the same time as the lid animation
    private void TweenItemNode()
    {
        if (!HasReward)
        {
            return;
        }

        // The node starts hidden; the next line needs the includeInactive overload because the
        // node was just deactivated.
        ItemNode.gameObject.SetActive(false);
        ItemNode.GetComponentInChildren<SpriteRenderer>(true).sprite = this.Reward.RewardSprite;
        // Rises to local y 23 over 1 second after a 0.4 second delay, easing out.
        var tween = ItemNode.transform.DOLocalMoveY(23f, 1f).SetEase(Ease.OutCubic).SetDelay(0.4f);

        bool willDisplayRewardAcquired = Singleton<ApplicationManager>.Instance.CurrentSaveGameData.HasSeenReward(this.Reward) && !this.Reward.AlwaysShowAcquireText;

        // The ItemNode's icon is on top of the HUD icon, so hide the ItemNode to
        // prevent overlap of these two icons.
        if (willDisplayRewardAcquired)
        {
            // OnStart fires after the delay, so the icon shows only while it rises and is hidden
            // again when the rise ends; for a reward not seen before, or one with
            // AlwaysShowAcquireText, it stays hidden throughout.
            tween.OnStart(() =>
            {
                this.ItemNode.gameObject.SetActive(true);
            });

            tween.OnComplete(() =>
            {
                this.ItemNode.gameObject.SetActive(false);
            });
        }
    }

    /// <summary>
    /// Class that defines possible states for a chest
    /// </summary>
    protected class TreasureChestStateMachine : StateMachine
    {
        /// <summary>
        /// Defined on the machine rather than on one state; drops loot at CenterOfMassNode when a
        /// LootDropper is present, and does nothing otherwise.
        /// </summary>
        private static void Handle(StateMachine.Instance instance, Messages.DropLoot msg)
        {
            StateNextHandler(instance, ref msg);
            TreasureChest chest = (TreasureChest)instance.User;

            var itemDropper = chest.GetComponent<LootDropper>();
            if (itemDropper != null)
            {
                itemDropper.DropLoot(chest.CenterOfMassNode, new FloatBounds(30f, 35f));
            }
        }

        /// <summary>
        /// The Initialize state hasn't gotten any messages or commands yet.
        /// </summary>
        [State.InitialState]
        protected class Initialize : State
        {
            private static void Handle(StateMachine.Instance instance, CommonMessages.InitializationCompleted msg)
            {
                StateNextHandler(instance, ref msg);

                // An Open received during initialization goes straight to Opened, whatever its
                // FastForward value, skipping the Opening events and the item tween.
                if (((TreasureChest)instance.User).wasToldToOpenDuringInit)
                {
                    StateMachine.ChangeState<Opened>(instance);
                }
                else
                {
                    StateMachine.ChangeState<Locked>(instance);
                }
            }

            private static void Handle(StateMachine.Instance instance, Messages.Open msg)
            {
                // We're still in initialization, so we can't start playing animations. Wait until Initialization is completed to respond.
                ((TreasureChest)instance.User).wasToldToOpenDuringInit = true;
            }
        }

        /// <summary>
        /// The Locked State is used before the chest opens.
        /// </summary>
        protected class Locked : State
        {
            private static void Enter(StateMachine.Instance instance)
            {
                TreasureChest chest = (TreasureChest)instance.User;
                chest.PlayAnim(AnimID.LockedLoop);

                chest.IsOpen = false;
            }

            private static void Handle(StateMachine.Instance instance, Messages.Open msg)
            {
                // FastForward jumps to Opened and skips everything Opening does: the opened and
                // ChestOpened events and the item tween.
                if (msg.FastForward)
                {
                    StateMachine.ChangeState<Opened>(instance);
                }
                else
                {
                    StateMachine.ChangeState<Opening>(instance);
                }
            }
        }

        /// <summary>
        /// The Opening State is used to play the opening animation before becoming Opened.
        /// </summary>
        protected class Opening : State
        {
            private static void Enter(StateMachine.Instance instance)
            {
                TreasureChest chest = (TreasureChest)instance.User;

                // Listeners run before IsOpen is set below, so they still read IsOpen as false.
                chest.opened.Invoke();
                if (chest.ChestOpened != null)
                {
                    chest.ChestOpened(chest);
                }

                chest.IsOpen = true;

                // Trigger any display effect of the Loot / Reward
                chest.TweenItemNode();

                // The Opening animation is optional; without it, the chest moves to Opened within
                // this same Enter.
                if (chest.HasAnim(AnimID.Opening))
                {
                    chest.PlayAnim(AnimID.Opening);
                }
                else
                {
                    StateMachine.ChangeState<Opened>(instance);
                }
            }

            /// <summary>
            /// Any animation completion while in Opening moves the chest on to Opened.
            /// </summary>
            private static void Handle(StateMachine.Instance instance, CommonMessages.AnimationCompleted msg)
            {
                StateMachine.ChangeState<Opened>(instance);
            }
        }

        /// <summary>
        /// The Opened State runs its animation on loop until it's left or destroyed.
        /// </summary>
        protected class Opened : State
        {
            private static void Enter(StateMachine.Instance instance)
            {
                TreasureChest chest = (TreasureChest)instance.User;
                chest.PlayAnim(AnimID.OpenedLoop);

                // IsOpen is set again here because the fast-forward and initialization paths reach
                // Opened without passing through Opening.
                chest.IsOpen = true;
            }
        }
    }

    public static partial class Messages
    {
        public struct Open
        {
            /// <summary>
            /// Defaults to false, so new Messages.Open() and default(Messages.Open) both take the
            /// animated path.
            /// </summary>
            public bool FastForward { get; set; }
        }
    }

    /// <summary>
    /// PlayAnim uses these IDs; only Opening is checked with HasAnim before it is played.
    /// </summary>
    protected enum AnimID
    {
        LockedLoop,
        Opening,
        OpenedLoop,
    }
}
