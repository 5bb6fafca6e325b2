/*
 * Fires a list of ammo prefabs one after another, leaving the spawning and setup of each index to
 * subclasses through SpawnAndConfigureShotIndex. StartSpawning begins at index 0. FireShot spawns
 * the ammo, passes on the DamageOwner and tells listeners with InstanceSpawned. It then either
 * waits TimeBetweenShots on a fixed-update timer or goes straight to
 * HandleTimeBetweenShotsCompleted. That handler fires the next index, restarts the pass after
 * LoopDelay when looping, or sends SpawnerFinished. Timer completions reach this class as messages
 * through the static dispatcher and Handle.
 */
using BitStrap;
using UnityEngine;
using System.Collections.Generic;
using MelbeTiaGames.Tools;
using MelbeTiaGames.StateMachine;

/// <summary>
/// Class which knows how to configure and spawn a derived spawner type using a pattern.
/// </summary>
public abstract class PatternSpawner<T> : BaseSpawner where T : WorldObject
{
    /// <summary>
    /// Simple Convenience method to Create a Card Spawner on any transform
    /// </summary>
    public static U SpawnOn<U>(Transform parent, DamageOwner damageOwner = null) where U : PatternSpawner<T>
    {
        // Creates a child object at the parent's local origin and adds the spawner to it.
        GameObject spawnHost = new GameObject("PatternSpawner");
        spawnHost.transform.SetParent(parent);
        spawnHost.transform.localPosition = Vector3.zero;
        var spawner = spawnHost.AddComponent<U>();
        // The caller gets the straight heading pattern and default settings: a single pass, no
        // delays and no speed bounds.
        spawner.ShotPattern = Singleton<ApplicationManager>.Instance.HeadingPatterns.Straight;
        // A null owner is stored as null, and the DamageOwner getter then reports
        // DamageOwner.None.
        spawner.DamageOwner = damageOwner;
        spawner.InitializeDefaultValues();
        return spawner;
    }

    [Header("Pattern Spawner")]
    [NotNull] [SerializeField]
    [Tooltip("The pattern of headings to use when spawning the ammo.")]
    private HeadingPattern shotPattern;

    /// <summary>
    /// timeBetweenShots also separates the last shot from the end of the pass, and 0 fires a whole
    /// pass within one call. loopDelay separates passes when isLooping is set.
    /// </summary>
    [Header("Burst Settings")]
    [SerializeField] [BackingFieldTooltip]
    private float timeBetweenShots;
    [SerializeField] [BackingFieldTooltip]
    private bool isLooping;
    [SerializeField] [BackingFieldTooltip]
    private float loopDelay;

    /// <summary>
    /// A bound set to FloatBounds.NaN counts as unset; DoodadSpawner then uses 0 for that speed.
    /// </summary>
    [Header("Shot Settings")]
    [SerializeField] [BackingFieldTooltip]
    private FloatBounds speedXYMinMax;
    [SerializeField] [BackingFieldTooltip]
    private FloatBounds speedZMinMax;
    [SerializeField] [BackingFieldTooltip]
    private FloatBounds rotationSpeedMinMax;

    [SerializeField]
    [Tooltip("Ammo to spawn during a loop.")]
    private List<T> ammo = new List<T>();

    /// <summary>
    /// The index of the most recent shot in the current pass. A pass ends when this equals the last
    /// ammo index.
    /// </summary>
    private int lastSpawnedIndex = 0;

    private TimerSet fixedUpdateTimers;

    private static class TimerIDs
    {
        public const string TimeBetweenShotsCompleted = "TimeBetweenShotsCompleted";
        public const string LoopDelayCompleted = "LoopDelayCompleted";
    }
        
    /// <summary>
    /// Subclasses spawn and set up the ammo entry at this index and return it. The index is already
    /// reduced into the ammo list's range.
    /// </summary>
    protected abstract T SpawnAndConfigureShotIndex(int index);

    #region public Methods

    public HeadingPattern ShotPattern
    {
        get { return this.shotPattern; }
        set { this.shotPattern = value; }
    }

    public float TimeBetweenShots
    {
        get { return this.timeBetweenShots; }
        set { this.timeBetweenShots = value; }
    }

    public bool IsLooping
    {
        get { return this.isLooping; }
        set { this.isLooping = value; }
    }

    public float LoopDelay
    {
        get { return this.loopDelay; }
        set { this.loopDelay = value; }
    }

    public FloatBounds SpeedXYMinMax
    {
        get { return this.speedXYMinMax; }
        set { this.speedXYMinMax = value; }
    }

    public FloatBounds SpeedZMinMax
    {
        get { return this.speedZMinMax; }
        set { this.speedZMinMax = value; }
    }

    public FloatBounds RotationSpeedMinMax
    {
        get { return this.rotationSpeedMinMax; }
        set { this.rotationSpeedMinMax = value; }
    }

    protected List<T> Ammo
    {
        get { return this.ammo; }
    }

    [Button]
    public override void StartSpawning()
    {
        this.StartLoop();
    }

    public void AssignAmmo(params T[] ammo)
    {
        // Replaces the list with a copy of the given array, so later changes to the array do not
        // reach it.
        this.ammo = new List<T>(ammo);
    }

    public void AssignAmmo(T ammo, int count)
    {
        // The same prefab is added count times. A count of 0 leaves nothing to fire.
        this.ammo = new List<T>(count);
        for (int i = 0; i < count; ++i)
        {
            this.ammo.Add(ammo);
        }
    }

    #endregion

    #region Message Handling

    public override void SendMsg<TMsg>(TMsg msg)
    {
        // Message passes by this class. Before (on) way back to sender, check to see if
        // message type used by this class - use if so, otherwise use default.
        if (!dispatcher.Dispatch(this, msg))
        {
            base.SendMsg(msg);
        }
    }

    private void Handle(CommonMessages.TimerCompleted timerCompleted)
    {
        // The timer message is forwarded up first and then matched against this spawner's own
        // timer ids. Any other id is ignored here.
        base.SendMsg(timerCompleted);
        if (timerCompleted.TimerId == TimerIDs.TimeBetweenShotsCompleted)
        {
            this.HandleTimeBetweenShotsCompleted();
        }
        else if (timerCompleted.TimerId == TimerIDs.LoopDelayCompleted)
        {
            this.HandleLoopDelayCompleted();
        }
    }

    #endregion

    #region Unity Editor

    protected override void Reset()
    {
        base.Reset();

        // An editor Reset restores the same defaults that SpawnOn applies.
        this.InitializeDefaultValues();
    }


    #endregion


    #region Unity LifeCycle

    protected override void Initialize()
    {
        base.Initialize();
        // FixedUpdate advances this set, so shot intervals and loop delays are timed in fixed
        // steps.
        this.fixedUpdateTimers = new TimerSet(this);
    }

    protected void FixedUpdate()
    {
        this.fixedUpdateTimers.Update(Time.fixedDeltaTime);
    }

    #endregion

    #region Helper Methods

    /// <summary>
    /// Because this field is static in a generic class, one dispatcher exists per ammo type T and
    /// is shared by all spawners of that type.
    /// </summary>
    private static MessageDispatcher<PatternSpawner<T>> dispatcher = 
        new MessageDispatcher<PatternSpawner<T>>();

    private void InitializeDefaultValues()
    {
        this.timeBetweenShots = 0f;
        this.isLooping = false;
        this.loopDelay = 0f;
        this.speedXYMinMax = FloatBounds.NaN;
        this.speedZMinMax = FloatBounds.NaN;
        this.rotationSpeedMinMax = FloatBounds.NaN;
    }

    private void StartLoop()
    {
        // Looping with no delay and no shot interval would cycle through StartLoop, FireShot and
        // the completion handler without end, so such a spawner spawns nothing.
        if (this.IsLooping && Mathf.Approximately(this.LoopDelay, 0f) &&
            Mathf.Approximately(this.TimeBetweenShots, 0f))
        {
            string errorMsg = string.Format(
                "PatternSpawner [{0}] detected an infinite loop. " +
                "If Spawner should be looping, you must specify either a loop delay or " +
                "time between shots.", this.gameObject.name);
            return;
        }

        // With empty ammo, nothing starts and SpawnerFinished is never sent.
        if (this.ammo.Count > 0)
        {
            this.FireShot(0);
        }
    }

    private void HandleTimeBetweenShotsCompleted()
    {
        // For example, with three ammo and 0.2 s between shots, shots go out at 0, 0.2 and 0.4 s,
        // and the pass ends at 0.6 s when the last shot's timer completes.
        if (this.lastSpawnedIndex != this.ammo.Count - 1)
        {
            // Spawn next Shot
            this.FireShot(this.lastSpawnedIndex + 1);
            return;
        }

        if (this.IsLooping)
        {
            if (this.LoopDelay > 0f)
            {
                this.fixedUpdateTimers.StartTimer(TimerIDs.LoopDelayCompleted, this.LoopDelay);
            }
            else
            {
                // With no delay, the next pass starts within this same call.
                this.HandleLoopDelayCompleted();
            }
        }
        else
        {
            // Notify to owner we are done
            var finishedMessage = new Notify.SpawnerFinished() { Spawner = this };
            // This is sent only by a non-looping spawner, at the end of its single pass.
            this.NotificationListeners.SendMessageToAll(finishedMessage);
        }
    }

    private void HandleLoopDelayCompleted()
    {
        this.StartLoop();
    }

    private void FireShot(int shotIndex)
    {
        // The modulo keeps the index inside the current ammo list.
        int index = shotIndex % this.ammo.Count;
        var spawnedInstanceAsWorldObject = this.SpawnAndConfigureShotIndex(index);
        var spawnedInstanceAsDamageOwnerCarrier = spawnedInstanceAsWorldObject as IDamageOwnerCarrier;

        if (spawnedInstanceAsDamageOwnerCarrier != null)
        {
            // A spawned object that carries a damage owner takes on this spawner's owner.
            spawnedInstanceAsDamageOwnerCarrier.DamageOwner = this.DamageOwner;
        }

        // Notify owners what we just spawned
        var instanceSpawnedMessage = new Notify.InstanceSpawned() { SpawnedInstance = spawnedInstanceAsWorldObject};
        // Listeners hear about each instance before the next shot is scheduled or fired.
        this.NotificationListeners.SendMessageToAll(instanceSpawnedMessage);

        // The index is recorded before scheduling, because with no interval the completion handler
        // runs at once and reads it.
        this.lastSpawnedIndex = shotIndex;

        if (this.TimeBetweenShots > 0f)
        {
            this.fixedUpdateTimers.StartTimer(TimerIDs.TimeBetweenShotsCompleted, this.TimeBetweenShots);
        }
        else
        {
            this.HandleTimeBetweenShotsCompleted();
        }
    }

    #endregion
}
