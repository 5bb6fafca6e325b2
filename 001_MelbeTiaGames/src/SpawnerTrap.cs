/*
 * Wires a trigger region to a BaseSpawner. At late initialization it listens to the spawner's
 * notifications, hands it this trap's DamageOwner, and hooks the trigger's enter event to
 * TriggerTrap, calling TriggerTrap at once when autoTrigger is set. TriggerTrap optionally spawns
 * a warning effect, then either starts a warning timer or starts spawning immediately, and
 * deactivates the trigger if disableAfterUse is set. SendMsg passes each message to the base class
 * and then to a static dispatcher. The Handle overloads react to timer completion, spawner
 * completion and spawned instances.
 */
using MelbeTiaGames.Tools;
using MelbeTiaGames.StateMachine;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// <para>
/// Spawner trap, a trap that can host a spawner; on trigger, the spawner will spring into action.
/// </para>
/// </summary>
public class SpawnerTrap : FX, IDamageOwnerCarrier
{
    /// <summary>
    /// Static, so one dispatcher serves every SpawnerTrap; each Dispatch call is given the
    /// receiving trap along with the message.
    /// </summary>
    private static MessageDispatcher<SpawnerTrap> dispatcher = new MessageDispatcher<SpawnerTrap>();

    public static class Notify
    {
        public struct InstanceSpawned
        {
            public SpawnerTrap Trap
            {
                get;
                set;
            }

            public WorldObject SpawnedInstance
            {
                get;
                set;
            }
        }
    }

    [Header("Spawner Trap")]
    [NotNull]
    [SerializeField]
    [Tooltip("The spawner to fire when the trigger is touched.")]
    private BaseSpawner spawner = null;

    [SerializeField]
    [BackingFieldTooltip]
    private bool autoTrigger = false;

    [SerializeField]
    [Tooltip("The trigger that springs the trap.")]
    private Trigger trigger = null;

    [SerializeField]
    [Tooltip("Destroy the trap after it's been triggered.")]
    private bool destroyAfterUse = false;

    [SerializeField]
    [Tooltip("Disable the trap after it's been triggered.")]
    private bool disableAfterUse = true;

    [SerializeField]
    [Tooltip("Prefab to spawn after trap is triggered.")]
    private FX warningFXPrefab = null;

    [SerializeField]
    [Tooltip("The time to wait before spawning projectiles after trap has been triggered.")]
    private float warningTime = 0;

    private static class TimerIDs
    {
        public const string WarningTime = "WarningTime";
    }

    #region Initialization

    public bool AutoTrigger
    {
        get
        {
            return this.autoTrigger;
        }

        set
        {
            this.autoTrigger = value;
        }
    }
    
    public DamageOwner DamageOwner { get; set; }

    protected override bool ShouldFastForwardIdle 
    {
        get
        {
            // Spawner traps are not responsible for controlling when things are spawned, so should not fast-forward.
            return false;
        }
    }

    #endregion

    #region Message Handling

    public override void SendMsg<T>(T msg)
    {
        base.SendMsg(msg);
        SpawnerTrap.dispatcher.Dispatch(this, msg);
    }

    #endregion

    #region Message Handling

    private void Handle(CommonMessages.TimerCompleted timerCompleted)
    {
        if (timerCompleted.TimerId == SpawnerTrap.TimerIDs.WarningTime)
        {
            this.HandleWarningTime();
        }
    }

    private void Handle(BaseSpawner.Notify.SpawnerFinished spawnerFinished)
    {
        // Only a finish notice from this trap's own spawner counts, and then only when
        // destroyAfterUse is set; it destroys the whole GameObject.
        if (spawnerFinished.Spawner == this.spawner && this.destroyAfterUse)
        {
            Destroy(this.gameObject);
        }
    }
    
    private void Handle(BaseSpawner.Notify.InstanceSpawned instanceSpawned)
    {
        this.NotificationListeners.SendMessageToAll(new SpawnerTrap.Notify.InstanceSpawned()
        {
            Trap = this, 
            SpawnedInstance = instanceSpawned.SpawnedInstance,
        });
    }

    #endregion

    /// <summary>
    /// Triggers the trap, starting the spawning in the spawner. Intended to be called from a trigger region,
    /// as the callback includes the collider that touched it.
    /// </summary>
    /// <param name="trippingObject">Tripping object.</param>
    public void TriggerTrap(Collider2D trippingObject)
    {
        // Spawn the fxPrefab on the floor
        if (this.warningFXPrefab != null)
        {
            // The warning effect is placed at the spawner's position, not at the trap or the
            // collider that tripped it.
            WorldObject.Spawn2D<FX>(this.warningFXPrefab, this.spawner.Root.TopDownPosition, -90);
        }

        // A zero or negative warningTime skips the timer and starts spawning within this same
        // call.
        if (this.warningTime > 0)
        {
            this.Timers.StartTimer(SpawnerTrap.TimerIDs.WarningTime, this.warningTime);
        }
        else
        {
            this.HandleWarningTime();
        }

        // With disableAfterUse true (the default) the trigger object is deactivated, so the trap
        // fires once; when false the trigger stays active and the trap can fire again.
        this.SetTrapEnabled(!this.disableAfterUse);
    }

    protected override void LateInitialize()
    {
        base.LateInitialize();
        this.spawner.NotificationListeners.AddListener(this);

        // The owner is copied once here, so assigning DamageOwner after LateInitialize does not
        // reach the spawner.
        this.spawner.DamageOwner = this.DamageOwner;

        if (this.trigger != null)
        {
            this.trigger.gameObject.layer = (int)Layer.Trigger;
            this.trigger.EnterEvent.AddListener(this.TriggerTrap);
        }

        // If autoTrigger flagged, activate the spawner instantly
        if (this.autoTrigger)
        {
            // Null is passed because no collider tripped the trap; TriggerTrap never reads its
            // argument.
            this.TriggerTrap(null);
        }
    }

    private void HandleWarningTime()
    {
        this.spawner.StartSpawning();
    }

    private void SetTrapEnabled(bool enabled)
    {
        if (this.trigger != null)
        {
            this.trigger.gameObject.SetActive(enabled);
        }
    }
}
