/*
 * Holds the designer-set configuration for one kind of buff as a Unity asset, exposed through
 * read-only getters that Buff reads at run time. SpawnBuff builds a Buff from it, and the Buff
 * constructor calls Refresh at once, which reads Duration, Behavior, the event-over-time settings
 * and the FX fields. The event-over-time getters are chained gates. EventOverTimeBehavior reports
 * Invalid unless Behavior is EventOverTime, and each per-event config getter returns its struct's
 * default unless EventOverTimeBehavior matches. As a result, values left serialized in fields that
 * don't apply never reach Buff.
 */
using System;
using MelbeTiaGames.Tools;
using UnityEngine;

/// <summary>
/// Template for a Buff, which handles things that the Hero should respond to. E.g. Blessing, or Burning.
/// This can handle a stat buff or a debuff, or a buff that does something during its duration.
/// </summary>
public class BuffTemplate : ScriptableObject
{
    [SerializeField]
    private Sprite iconInHUD = default;
    /// <summary>
    /// Buff.Refresh starts the expiry timer only when this is zero or more. A negative duration
    /// therefore gives a buff with no timed end, which in the shown Buff code ends only through End
    /// or Cancel.
    /// </summary>
    [SerializeField]
    [BackingFieldTooltip]
    private float duration = default;
    [SerializeField]
    [BackingFieldTooltip]
    private MultipleApplicationMode multiApplicationMode = default;
    /// <summary>
    /// Buff.Refresh spawns startFX at the target on every refresh, including the one at creation,
    /// and parents it to the target's transform.
    /// </summary>
    [Space]
    [SerializeField]
    [BackingFieldTooltip]
    private FX startFX = default;
    /// <summary>
    /// Refresh spawns loopFX only while no looping instance is held, so a later refresh does not
    /// add a second one; expiry sends it a Die message and drops it.
    /// </summary>
    [SerializeField]
    [BackingFieldTooltip]
    private FX loopFX = default;
    /// <summary>
    /// On expiry Buff spawns endFX, or cancelFX instead when Cancel ended it, and parents either
    /// one to the target.
    /// </summary>
    [SerializeField]
    [BackingFieldTooltip]
    private FX endFX = default;
    [SerializeField]
    [BackingFieldTooltip]
    private FX cancelFX = default;
    [SerializeField]
    [Tooltip("FX to play when a stack is added. Only valid if multiApplicationMode is StackInstances or StackIntensity.")]
    [ConditionalShow("multiApplicationMode", true, new int[] { (int)MultipleApplicationMode.StackInstances, (int)MultipleApplicationMode.StackIntensity })]
    private FX stackAddedFX = default;
    [SerializeField]
    [Tooltip("FX to play when a stack is removed (due to duration). Only valid if multiApplicationMode is StackInstances or StackIntensity.")]
    [ConditionalShow("multiApplicationMode", true, new int[] { (int)MultipleApplicationMode.StackInstances, (int)MultipleApplicationMode.StackIntensity })]
    private FX stackRemovedFX = default;
    /// <summary>
    /// This decides which group below matters. ModifyStat makes Buff run statModifier on a stat,
    /// EventOverTime makes it fire an event on a timer, and NoEffect does neither.
    /// </summary>
    [Space]
    [SerializeField]
    [BackingFieldTooltip]
    private BehaviorMode behavior = default;
    /// <summary>
    /// TryApply is called IntensityCount times in a row, each time on the previous result and with
    /// the same unbuffed initial value.
    /// </summary>
    [SerializeField]
    [Tooltip("Only valid if Behavior is BehaviorMode.ModifyStat")]
    [ConditionalShow("behavior", true, new[] { (int)BehaviorMode.ModifyStat })]
    private StatModifier statModifier = default;
    [SerializeField]
    [Tooltip("Only valid if Behavior is BehaviorMode.EventOverTime")]
    [ConditionalShow("behavior", true, new[] { (int)BehaviorMode.EventOverTime })]
    private EventOverTimeConfiguration eventOverTimeConfig = default;
    [SerializeField]
    [Tooltip("Only valid if Behavior is BehaviorMode.EventOverTime")]
    [ConditionalShow("behavior", true, new[] { (int)BehaviorMode.EventOverTime })]
    private EventOverTimeBehaviorMode eventOverTimeBehavior = default;
    [SerializeField]
    [Tooltip("Only valid if eventOverTimeBehavior is EventOverTimeBehaviorMode.Heal")]
    [ConditionalShow("eventOverTimeBehavior", true, new[] { (int)EventOverTimeBehaviorMode.Heal })]
    private HealOverTimeConfiguration healOverTimeConfig = default;
    [SerializeField]
    [Tooltip("Only valid if eventOverTimeBehavior is EventOverTimeBehaviorMode.GiveEnergy")]
    [ConditionalShow("eventOverTimeBehavior", true, new[] { (int)EventOverTimeBehaviorMode.GiveEnergy })]
    private EnergyOverTimeConfiguration energyOverTimeConfig = default;
    [SerializeField]
    [Tooltip("Only valid if eventOverTimeBehavior is EventOverTimeBehaviorMode.Damage")]
    [ConditionalShow("eventOverTimeBehavior", true, new[] { (int)EventOverTimeBehaviorMode.Damage })]
    private DamageOverTimeConfiguration damageOverTimeConfig = default;
    [SerializeField]
    [Tooltip("Only valid if eventOverTimeBehavior is EventOverTimeBehaviorMode.Spawn")]
    [ConditionalShow("eventOverTimeBehavior", true, new[] { (int)EventOverTimeBehaviorMode.Spawn })]
    private SpawnOverTimeConfiguration spawnOverTimeConfig = default;
    [SerializeField]
    [Tooltip("Only valid if eventOverTimeBehavior is EventOverTimeBehaviorMode.SendMessage")]
    [ConditionalShow("eventOverTimeBehavior", true, new[] { (int)EventOverTimeBehaviorMode.SendMessage })]
    private SendMessageOverTimeConfiguration sendMessageOverTimeConfig = default;
    [Space]
    [SerializeField]
    [BackingFieldTooltip]
    private BuffTemplate[] canceledByBuffs = default;
    [SerializeField]
    [BackingFieldTooltip]
    private BuffTemplate[] preventBuffs = default;

    public enum MultipleApplicationMode
    {
        RefreshExisting,
        ReplaceExisting,
        StackInstances,
        StackIntensity,
        IgnoreNew
    }

    public enum BehaviorMode
    {
        // Just the start and end FX. Passes along any other messages to other FX and effects.
        NoEffect,

        // Applies an event over time for a certain duration.
        EventOverTime,

        // Modifies a stat number for a certain duration.
        ModifyStat
    }

    /// <summary>
    /// Invalid is the first member, so it is also the value of an unset field. Buff's event switch
    /// has no case for it, so an Invalid event performs nothing.
    /// </summary>
    public enum EventOverTimeBehaviorMode
    {
        Invalid,
        Heal,
        Damage,
        Spawn,
        SendMessage,
        GiveEnergy
    }

    public Sprite IconInHUD
    {
        get { return this.iconInHUD; }
    }

    public float Duration
    {
        get { return this.duration; }
    }

    public MultipleApplicationMode MultiApplicationMode
    {
        get { return this.multiApplicationMode; }
    }

    public FX StartFX
    {
        get { return this.startFX; }
    }

    public FX LoopFX
    {
        get { return this.loopFX; }
    }

    public FX EndFX
    {
        get { return this.endFX; }
    }

    public FX CancelFX
    {
        get { return this.cancelFX; }
    }

    public BehaviorMode Behavior
    {
        get { return this.behavior; }
    }

    public StatModifier StatModifier
    {
        get { return this.statModifier; }
    }

    /// <summary>
    /// For example, a template with Behavior ModifyStat and eventOverTimeBehavior left at Heal
    /// reports Invalid here, and HealOverTimeConfig then returns a default struct with HealAmount
    /// 0.
    /// </summary>
    public EventOverTimeBehaviorMode EventOverTimeBehavior
    {
        get
        {
            if (Behavior != BehaviorMode.EventOverTime)
            {
                return EventOverTimeBehaviorMode.Invalid;
            }

            return this.eventOverTimeBehavior;
        }
    }

    /// <summary>
    /// Outside EventOverTime this returns a zero interval and PerformEventAtStart false; Buff reads
    /// it only when Behavior is EventOverTime.
    /// </summary>
    public EventOverTimeConfiguration EventOverTimeConfig
    {
        get
        {
            if (Behavior != BehaviorMode.EventOverTime)
            {
                return default(EventOverTimeConfiguration);
            }

            return this.eventOverTimeConfig;
        }
    }

    public HealOverTimeConfiguration HealOverTimeConfig
    {
        get
        {
            if (EventOverTimeBehavior != EventOverTimeBehaviorMode.Heal)
            {
                return default(HealOverTimeConfiguration);
            }

            return this.healOverTimeConfig;
        }
    }

    public EnergyOverTimeConfiguration EnergyOverTimeConfig
    {
        get
        {
            if (EventOverTimeBehavior != EventOverTimeBehaviorMode.GiveEnergy)
            {
                return default(EnergyOverTimeConfiguration);
            }

            return this.energyOverTimeConfig;
        }
    }

    public DamageOverTimeConfiguration DamageOverTimeConfig
    {
        get
        {
            if (EventOverTimeBehavior != EventOverTimeBehaviorMode.Damage)
            {
                return default(DamageOverTimeConfiguration);
            }

            return this.damageOverTimeConfig;
        }
    }

    public SpawnOverTimeConfiguration SpawnOverTimeConfig
    {
        get
        {
            if (EventOverTimeBehavior != EventOverTimeBehaviorMode.Spawn)
            {
                return default(SpawnOverTimeConfiguration);
            }

            return this.spawnOverTimeConfig;
        }
    }

    public SendMessageOverTimeConfiguration SendMessageOverTimeConfig
    {
        get
        {
            if (EventOverTimeBehavior != EventOverTimeBehaviorMode.SendMessage)
            {
                return default(SendMessageOverTimeConfiguration);
            }

            return this.sendMessageOverTimeConfig;
        }
    }

    public BuffTemplate[] CanceledByBuffs
    {
        get { return this.canceledByBuffs; }
    }

    public BuffTemplate[] PreventBuffs
    {
        get { return this.preventBuffs; }
    }

    /// <summary>
    /// Spawns a buff targeted at the passed-in buffUser, using this template. Use this to create buffs on the fly.
    /// </summary>
    /// <param name="buffTemplate">The template to create the buff from.</param>
    /// <param name="buffUser">The target of the buff.</param>
    /// <param name="instigator">Some Templates can use the instigator.</param>
    /// <returns>The spawned buff.</returns>
    public static Buff SpawnBuff(BuffTemplate buffTemplate, BuffUser buffUser, WorldObject instigator = null)
    {
        // The argument order differs from the Buff constructor, which takes the target first. The
        // returned buff has already run Refresh, so its timers are running and its start and loop
        // FX are spawned if set.
        return new Buff(buffUser, buffTemplate, instigator);
    }

    [System.Serializable]
    public struct EventOverTimeConfiguration
    {
        /// <summary>
        /// Buff starts the interval timer with this value in Refresh and again after every event.
        /// For example, a 2 s interval with PerformEventAtStart gives events at 0, 2, 4 s and
        /// onward until expiry stops all timers.
        /// </summary>
        [Tooltip("Seconds between which buff event will occur.")]
        public float EventIntervalInSeconds;
        /// <summary>
        /// This is checked on every Refresh, not only at creation, so refreshing a buff with this
        /// set fires an extra event at once.
        /// </summary>
        public bool PerformEventAtStart;
    }

    [System.Serializable]
    public struct HealOverTimeConfiguration
    {
        /// <summary>
        /// The amount is multiplied by the buff's IntensityCount before Health.Heal, so 5 at
        /// intensity 3 heals 15 per event.
        /// </summary>
        public int HealAmount;
    };

    [System.Serializable]
    public struct EnergyOverTimeConfiguration
    {
        /// <summary>
        /// Energy is scaled the same way: 4 at intensity 2 gives 8 per event.
        /// </summary>
        public int EnergyAmount;
    };

    [System.Serializable]
    public struct DamageOverTimeConfiguration
    {
        /// <summary>
        /// The damage built from this info has its amount multiplied by IntensityCount, uses the
        /// instigator (if any) as damage owner, and has zero knockback.
        /// </summary>
        public DamageInfo DamageInfo;
    };

    [System.Serializable]
    public struct SpawnOverTimeConfiguration
    {
        /// <summary>
        /// Spawned IntensityCount times per event at the owner's root position.
        /// </summary>
        public WorldObject WorldObjectPrefab;
        /// <summary>
        /// When false, each spawn is attached to the owner's root.
        /// </summary>
        public bool IsSpawnedDetached;
    }

    [System.Serializable]
    public struct SendMessageOverTimeConfiguration
    {
        /// <summary>
        /// Sent to the buff owner IntensityCount times per event.
        /// </summary>
        public SerializedMessage.ID MessageToSend;
    }
}
