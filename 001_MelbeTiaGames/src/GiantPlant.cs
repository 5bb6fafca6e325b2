using System.Collections.Generic;
using MelbeTiaGames.StateMachine;
using MelbeTiaGames.Tools;
using UnityEngine;

public class GiantPlant : Doodad
{
    /// <summary>
    /// All states handled by GiantPlantStateMachine
    /// </summary>
    protected class GiantPlantStateMachine : DoodadStateMachine
    {
        /// <summary>
        /// Active state, do nothing, wait to be hit or destroyed
        /// </summary>
        protected class Active : DoodadStateMachine.Active
        {
            /// <summary>
            /// Any damage knocks the fruit loose. DropFruit does nothing when no fruit is attached.
            /// </summary>
            private static void Handle(StateMachine.Instance instance, Health.Notify.DamageReceived msg)
            {
                var plant = (GiantPlant)instance.User;
                plant.DropFruit();

                StateMachine.StateNextHandler(instance, ref msg);
            }
        }

        /// <summary>
        /// Handles deaths of this plant's own dropped fruit only. The plant subscribes to each
        /// fruit in DropFruit, and other Died messages just pass through.
        /// </summary>
        private static void Handle(StateMachine.Instance instance, Doodad.Notify.Died msg)
        {
            var plant = (GiantPlant)instance.User;
            if (plant.droppedFruit.Contains(msg.Doodad))
            {
                plant.OnFruitDestroyed(msg.Doodad);
            }

            StateMachine.StateNextHandler(instance, ref msg);
        }

        /// <summary>
        /// The respawn is ignored if respawning has since been disabled on this plant.
        /// </summary>
        private static void Handle(StateMachine.Instance instance, CommonMessages.TimerCompleted msg)
        {
            if (msg.TimerId == TimerIDs.FruitRespawnDelayComplete)
            {
                GiantPlant plant = (GiantPlant)instance.User;
                if (plant.isFruitRespawned)
                {
                    plant.HandleFruitRespawnDelayCompleted();
                }
            }

			StateMachine.StateNextHandler(instance, ref msg);
		}
    }

    /// <summary>
    /// Settings for determining when and how the fruit on the plant should respawn.
    /// </summary>
    [System.Serializable]
    private struct FruitRespawnSettings
    {
        /// <summary>
        /// Specifies what will start the process of respawning the fruit.
        /// </summary>
        public enum RespawnModeType
        {
            /// <summary>
            /// When the fruit is dropped—either by the user or via a destructible plant—will the fruit initiate a respawn timer.
            /// </summary>
            WhenFruitDropped,

            /// <summary>
            /// All dropped fruit must be destroyed before the respawn timer will start.
            /// </summary>
            WhenFruitDestroyed
        }

        [SerializeField]
        [Tooltip("What should trigger the fruit getting respawned.")]
        public RespawnModeType RespawnMode;

        [SerializeField]
        [Tooltip("Once triggered, how long to wait before respawning the fruit.")]
        public float RespawnDelay;

        /// <summary>
        /// Zero or negative means unlimited. With a value of 2, the fruit regrows at most twice.
        /// </summary>
        [SerializeField]
        [Tooltip("If greater than zero, the max number of times that the fruit should respawn.")]
        public int RespawnLimit;
    }

    /// <summary>
    /// Timer IDs that are used only in GiantPlant-related classes.
    /// </summary>
    protected static class TimerIDs
    {
        public const string FruitRespawnDelayComplete = "FruitRespawnDelayComplete";
    }

    [HeaderAttribute("Giant Plant")]
    [SerializeField]
    [Tooltip("Reference to the Fruit prefab to spawn.")]
    private Doodad fruitPrefab;

    [SerializeField]
    [Tooltip("Should the giant vine start with a fruit on it always? Note that Rooms should tell vines which ones should have fruit.")]
    private bool startWithSpawnedFruit;

    [SerializeField]
    [Tooltip("Flag that determines whether the fruit should respawn or not.")]
    private bool isFruitRespawned;

    [SerializeField]
    [Tooltip("Settings for how the fruit should get respawned.")]
    [MelbeTiaGames.Tools.ConditionalShow("isFruitRespawned", true)]
    private FruitRespawnSettings fruitRespawnSettings;
    
    private Doodad spawnedFruit;
    private List<Doodad> droppedFruit;
    private int numFruitRespawnsPerformed;

    /// <summary>
    /// Gets whether this GiantPlant has fruit growing on it.
    /// </summary>
    public bool HasFruit
    {
        get
        {
            return this.spawnedFruit != null;
        }
    }

    /// <summary>
    /// droppedFruit must exist before any damage or fruit death arrives.
    /// </summary>
    protected override void LateInitialize()
    {
        base.LateInitialize();
        this.droppedFruit = new List<Doodad>();
        if (startWithSpawnedFruit)
        {
            this.SpawnFruit();
        }

        // A plant without fruit is made invulnerable. SpawnFruit reverses this.
        if (this.spawnedFruit == null)
        {
            // If we aren't spawning fruit, we're probably saving something,
            // so make ourselves unable to take damage.
            HealthUser.SetInvulnerable(true);
        }
    }

    /// <summary>
    /// The fruit is spawned with its controller and collisions off so it stays on the Proj0 node
    /// until it is dropped. Spawning again overwrites spawnedFruit, and the earlier fruit is no
    /// longer tracked.
    /// </summary>
    public void SpawnFruit()
    {
        Node fruitPlacement = FindNodeByID(NodeID.Proj0);
        this.spawnedFruit = WorldObject.Spawn2D <Doodad> (this.fruitPrefab, fruitPlacement.TopDownPosition, -90f);
        this.spawnedFruit.AttachTo(fruitPlacement, false, false);
            
        BaseController2D controller = spawnedFruit.GetExpectedComponent<BaseController2D>();
        controller.enabled = false;
        this.spawnedFruit.SetCollisionEnabled(false);

        HealthUser.SetInvulnerable(false);
    }

    /// <summary>
    /// Moves the plant's loot onto the fruit, releases the fruit upward, and may start the respawn
    /// delay.
    /// </summary>
    private void DropFruit()
    {
        if (this.spawnedFruit != null)
        {
            // Since the Fruit is attached, we need to find the LootDropper
            // and THEN detach and move the Fruit up.
            LootDropper loot = this.GetComponent<LootDropper>();
            if (loot != null)
            {
                // Loot is copied before Detach so the fruit carries the reward. The plant's own
                // dropper is emptied so the reward is never dropped twice.
                LootDropper fruitDrop = spawnedFruit.gameObject.AddComponent<LootDropper>();
                fruitDrop.Loot = loot.Loot;
                fruitDrop.Reward = loot.Reward;

                // Nullify the loot from the fruit so that it doesn't drop on death.
                loot.Loot = null;
                loot.Reward = null;
            }

            this.spawnedFruit.Detach();

            // Listen to the fruit's messages so we know when it dies.
            this.spawnedFruit.NotificationListeners.AddListener(this);

            // Enable the controller and collisions on the fruit, and move it up.
            BaseController2D controller = this.spawnedFruit.GetExpectedComponent<BaseController2D>();
            controller.enabled = true;
            this.spawnedFruit.SetCollisionEnabled(true);
            controller.SetVerticalSpeed(100f);

            droppedFruit.Add(spawnedFruit);
            // Clearing this makes HasFruit false and lets further damage pass as a no-op.
            this.spawnedFruit = null;

            if (this.isFruitRespawned && this.fruitRespawnSettings.RespawnMode == FruitRespawnSettings.RespawnModeType.WhenFruitDropped)
            {
                this.StartFruitRespawnDelay();
            }
        }
    }

    /// <summary>
    /// In WhenFruitDestroyed mode the timer restarts on each fruit death, not only after the last
    /// one.
    /// </summary>
    private void OnFruitDestroyed(Doodad fruit)
    {
        this.droppedFruit.Remove(fruit);

        if (this.isFruitRespawned && this.fruitRespawnSettings.RespawnMode == FruitRespawnSettings.RespawnModeType.WhenFruitDestroyed)
        {
            this.StartFruitRespawnDelay();
        }
    }

    private void StartFruitRespawnDelay()
    {
        // A zero or negative delay respawns at once without a timer.
        if (this.fruitRespawnSettings.RespawnDelay > 0)
        {
            this.Timers.StartTimer(TimerIDs.FruitRespawnDelayComplete, this.fruitRespawnSettings.RespawnDelay);
        }
        else
        {
            this.HandleFruitRespawnDelayCompleted();
        }
    }

    private void HandleFruitRespawnDelayCompleted()
    {
        bool performFruitRespawn = false;
        if (this.fruitRespawnSettings.RespawnLimit <= 0)
        {
            // If RespawnLimit is zero or negative, it is unlimited.
            performFruitRespawn = true;
        }
        else
        {
            // Check to see if this instance has already performed the maximum number of respawns.

            if (this.numFruitRespawnsPerformed < this.fruitRespawnSettings.RespawnLimit)
            {
                performFruitRespawn = true;
            }
        }

        if (performFruitRespawn)
        {
            this.SpawnFruit();
            // Counted only for respawns that actually happen, so the limit check compares
            // completed respawns.
            ++this.numFruitRespawnsPerformed;

            // Revive is sent because the plant may have died while its fruit was away.
            this.SendMsg(new Doodad.Messages.Revive());
        }
    }
}
