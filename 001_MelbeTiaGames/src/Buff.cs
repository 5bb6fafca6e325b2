using MelbeTiaGames.StateMachine;
using MelbeTiaGames.Tools;
using UnityEngine;

/// <summary>
/// Manages a buff. Typically Hero-targeted, this represents some sort of effect on a BuffUser.
/// For example, a Health buff will make a Hero's health increase, decrease, or do nothing.
/// </summary>
[System.Serializable]
public class Buff : IMessageReceiver
{
    [ReadOnly]
    [SerializeField]
    private BuffTemplate template = default;
    private BuffUser target;
    private WorldObject instigator;
    private TimerSet timers;
    private FX loopingFX;
    private int intensityCount = 1;

    /// <summary>
    /// One static dispatcher is shared by every Buff, and it routes messages such as TimerCompleted
    /// to the matching private Handle method.
    /// </summary>
    private static MessageDispatcher<Buff> dispatcher = new MessageDispatcher<Buff>();

    public Buff(BuffUser target, BuffTemplate buffTemplate, WorldObject instigator)
    {
        // The timers have to exist before Refresh, because Refresh starts them straight away.
        timers = new TimerSet(this);
        this.target = target;
        this.template = buffTemplate;
        this.instigator = instigator;

        this.Refresh();
    }

    public BuffTemplate Template
    {
        get { return this.template; }
    }

    /// <summary>
    /// Indicates whether this Buff is valid. A valid Buff is one that is targeting something valid. 
    /// Beyond that, the system should make a decision whether or not to keep the Buff around.
    /// </summary>
    /// <value>True if this instance is valid; otherwise, false.</value>
    public bool IsValid
    {
        get { return this.target != null; }
    }

    /// <summary>
    /// Gets the time remaining for the duration. This is not factored for buffs that have Intensities.
    /// </summary>
    /// <value>The time remaining in seconds.</value>
    public float TimeRemaining
    {
        get
        {
            return this.timers.GetTimeRemaining(Buff.TimerIDs.DurationExpired);
        }
    }

    public int IntensityCount
    {
        get
        {
            return this.intensityCount;
        }
        set
        {
            // The intensity count never goes below 1, so the loops that use it always run at least
            // once.
            if (value < 1)
            {
                value = 1;
            }

            this.intensityCount = value;
        }
    }

    private WorldObject BuffOwner
    {
        get { return this.target.Owner; }
    }

    /// <summary>
    /// Restarts the duration and interval timers and plays the start FX again. The looping FX is
    /// only spawned once, and repeat refreshes keep the existing one.
    /// </summary>
    public void Refresh()
    {
        // A negative duration never starts the expiry timer, so the buff lasts until it is ended
        // or canceled.
        if (this.Template.Duration >= 0.0f)
        {
            this.timers.StartTimer(Buff.TimerIDs.DurationExpired, this.template.Duration);
        }

        if (this.Template.Behavior == BuffTemplate.BehaviorMode.EventOverTime)
        {
            this.timers.StartTimer(
                Buff.TimerIDs.EventOverTimeInterval, 
                this.Template.EventOverTimeConfig.EventIntervalInSeconds);
            // If the event runs at start, it also restarts the interval timer that was started
            // just above. Both timers begin at the same time, so the timing stays the same.
            if (this.Template.EventOverTimeConfig.PerformEventAtStart)
            {
                this.OnEventInterval();
            }
        }

        if (this.template.StartFX != null)
        {
            var spawnObject = WorldObject.Spawn2D<FX>(
                this.template.StartFX, 
                new TopDown2DVector(this.target.transform.position), 
                -90f);

            spawnObject.transform.SetParent(this.target.transform);
        }
        if (this.template.LoopFX != null && this.loopingFX == null)
        {
            var loopFX = WorldObject.Spawn2D<FX>(
                this.template.LoopFX, 
                new TopDown2DVector(this.target.transform.position), 
                -90f);

            this.loopingFX = loopFX;
            this.loopingFX.transform.SetParent(this.target.transform);
        }
    }

    public void UpdateBuff(float dT)
    {
        this.timers.Update(dT);
    }

    public void SendMsg<T>(T msg) where T : struct
    {
        dispatcher.Dispatch<T>(this, msg);
    }

    /// <summary>
    /// A TimerCompleted message is the only way the duration and interval timers take effect.
    /// </summary>
    private void Handle(CommonMessages.TimerCompleted timerCompleted)
    {
        if (timerCompleted.TimerId == Buff.TimerIDs.DurationExpired)
        {
            this.OnExpired(false);
        }
        else if (timerCompleted.TimerId == Buff.TimerIDs.EventOverTimeInterval)
        {
            this.OnEventInterval();
        }
    }

    /// <summary>
    /// Ends the Buff if it is not allowed to intensify. If can intensify (if count > 1), it decrements 
    /// by 1 instead.
    /// </summary>
    public void End()
    {
        // The intensity drops one step at a time. A count of 3 needs three End calls before the
        // buff really expires.
        if (this.IntensityCount > 1)
        {
            --this.IntensityCount;
        }
        else
        {
            this.OnExpired(false);
        }
    }

    /// <summary>
    /// Ends the Buff immediately.
    /// </summary>
    public void Cancel()
    {
        this.OnExpired(true);
    }

    /// <summary>
    /// Factors in the modification of this buff into a stat value. Usually this is done by the BuffUser.
    /// </summary>
    /// <param name="statDescriptor">The stat descriptor that represents the value being modified.</param>
    /// <param name="modifiedValue">The modified value that is currently being calculated with buffs.</param>
    /// <param name="initialValue">The initial value without buffs.</param>
    /// <returns>The new modified value with this buff included.</returns>
    public float ApplyModificationsToStatValue(StatDescriptor statDescriptor, float modifiedValue, float initialValue)
    {
        if (this.Template.Behavior == BuffTemplate.BehaviorMode.ModifyStat)
        {
            // The modifier is applied once per intensity level, so it compounds: at intensity 2 it
            // works on its own result from the first pass.
            for (int i = 0; i < this.IntensityCount; ++i)
            {
                modifiedValue = this.Template.StatModifier.TryApply(statDescriptor, modifiedValue, initialValue);
            }
        }

        return modifiedValue;
    }

    /// <summary>
    /// Stops the timers and removes the looping FX before the end message goes out, so no interval
    /// event can fire after BuffEnded.
    /// </summary>
    private void OnExpired(bool wasCanceled)
    {
        this.timers.StopAllTimers();

        if (this.loopingFX != null)
        {
            this.loopingFX.SendMsg(default(FX.Messages.Die));
            this.loopingFX = null;
        }

        // Canceling plays CancelFX, while normal expiry and End play EndFX.
        FX endFX = wasCanceled ? this.Template.CancelFX : this.Template.EndFX;
        if (endFX != null)
        {
            FX spawnEnd = WorldObject.Spawn2D<FX>(endFX, new TopDown2DVector(this.target.transform.position), -90f);
            spawnEnd.transform.SetParent(this.target.transform);
        }

        this.target.SendMsg(new Notify.BuffEnded { Buff = this });
        // The target is set to null last, because the lines above still need its transform. After
        // this IsValid is false, and the timer handlers would fail if they ran.
        this.target = null;
    }

    private void OnEventInterval()
    {
        switch (this.Template.EventOverTimeBehavior)
        {
            case BuffTemplate.EventOverTimeBehaviorMode.Heal:
                this.PerformHealOverTimeEvent(this.Template.HealOverTimeConfig);
                break;
            case BuffTemplate.EventOverTimeBehaviorMode.GiveEnergy:
                this.PerformGiveEnergyOverTimeEvent(this.Template.EnergyOverTimeConfig);
                break;
            case BuffTemplate.EventOverTimeBehaviorMode.Damage:
                this.PerformDamageOverTimeEvent(this.Template.DamageOverTimeConfig);
                break;
            case BuffTemplate.EventOverTimeBehaviorMode.Spawn:
                this.PerformSpawnOverTimeEvent(this.Template.SpawnOverTimeConfig);
                break;
            case BuffTemplate.EventOverTimeBehaviorMode.SendMessage:
                this.PerformSendMessageOverTimeEvent(this.Template.SendMessageOverTimeConfig);
                break;
        }

        // The next interval is scheduled after the event runs, so the time an event takes does not
        // shorten the gap before the next one.
        if (this.Template.Behavior == BuffTemplate.BehaviorMode.EventOverTime)
        {
            this.timers.StartTimer(
                Buff.TimerIDs.EventOverTimeInterval, 
                this.Template.EventOverTimeConfig.EventIntervalInSeconds);
        }
    }

    private void PerformHealOverTimeEvent(BuffTemplate.HealOverTimeConfiguration config)
    {
        var healthUser = this.BuffOwner.GetComponent<HealthUser>();
        if (healthUser != null)
        {
            healthUser.Health.Heal(config.HealAmount * this.IntensityCount);
        }
    }

    private void PerformGiveEnergyOverTimeEvent(BuffTemplate.EnergyOverTimeConfiguration config)
    {
        var energyUser = this.BuffOwner.GetComponent<EnergyUser>();
        if (energyUser != null)
        {
            energyUser.Energy.GainEnergy(config.EnergyAmount * this.IntensityCount);
        }
    }

    private void PerformDamageOverTimeEvent(BuffTemplate.DamageOverTimeConfiguration config)
    {
        var damageOwner = this.instigator != null ? new DamageOwner(this.instigator) : DamageOwner.None;
        var healthUser = this.BuffOwner.GetComponent<HealthUser>();
        if (healthUser != null)
        {
            Damage damage = new Damage(
                    damageInfo: config.DamageInfo, 
                    position: this.BuffOwner.Root.TopDownPosition, 
                    knockbackVector: TopDown2DVector.Zero, 
                    damageOwner, 
                    sourceObject: null);

            // This scales the Info object that came from the config. If Damage does not copy it,
            // the template's amount is multiplied on every tick.
            damage.Info.Amount *= this.IntensityCount;

            healthUser.Health.TakeDamage(damage);
        }
    }

    private void PerformSpawnOverTimeEvent(BuffTemplate.SpawnOverTimeConfiguration config)
    {
        // One object is spawned per intensity level. Unless the config says detached, each one is
        // attached to the owner's root.
        for (int i = 0; i < this.IntensityCount; ++i)
        {
            WorldObject spawn = WorldObject.Spawn2D<WorldObject>(
                    config.WorldObjectPrefab, 
                    this.BuffOwner.Root.TopDownPosition, 
                    -90.0f);

            if (!config.IsSpawnedDetached)
            {
                spawn.AttachTo(this.BuffOwner.Root);
            }
        }
    }

    private void PerformSendMessageOverTimeEvent(BuffTemplate.SendMessageOverTimeConfiguration config)
    {
        // This reads the template directly, not the config parameter, and both give the same
        // value.
        var messageToSend = this.Template.SendMessageOverTimeConfig.MessageToSend;
        if (this.BuffOwner != null)
        {
            for (int i = 0; i < this.IntensityCount; ++i)
            {
                SerializedMessage.SendMsgByID(this.BuffOwner, messageToSend);
            }
        }
    }

    public static class Notify
    {
        public struct BuffEnded
        {
            public Buff Buff;
        }
    }

    /// <summary>
    /// These are the Timer IDs that the Buff wants to handle. When handling timers, use these IDs.
    /// </summary>
    protected static class TimerIDs
    {
        public const string DurationExpired = "DurationExpired";
        public const string EventOverTimeInterval = "EventOverTimeInterval";
    }
}
