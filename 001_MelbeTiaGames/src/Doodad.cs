/*
 * Defines the base behaviour of world props: a hierarchical state machine, optional health, shake
 * and damage reactions, loot on death and timed revival. Initialize creates a HealthUser from
 * healthConfig and wires the optional shake trigger to send Shake, and optionally Die, messages.
 * LateInitialize then subscribes to the controller's ground hits. In Active, damage plays a sound,
 * may shake, flashes HitFlash children for positive amounts, and moves to Dying when health is
 * gone or to Hit if that animation exists. Idle alternates a plain idle with random spice
 * animations on a timer. Dying notifies listeners, drops loot and may turn off collision and
 * shadow, and Dead can schedule an auto-revive that heals fully and returns to Active.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using BitStrap;
using MelbeTiaGames.StateMachine;
using MelbeTiaGames.Tools;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.Events;
using Debug = UnityEngine.Debug;

/// <summary>
/// Doodad.
/// A fun object used to spice up the game world.
/// Spawns loot, able to be revived.
/// </summary>
public partial class Doodad : FX
{
	/// <summary>
	/// Animation names
	/// </summary>
	protected enum AnimID
	{
		/// <summary>
		/// The Idle and Active states check HasAnim before entering Shake or Hit, and spice idles
		/// pick only among those present, so a doodad may provide any subset of these.
		/// </summary>
		SpiceA = 0,
		SpiceB,
		Shake,
		Hit,
	}

	public static partial class Messages
	{
		public struct Shake
		{
			/// <summary>
			/// The object that caused the shake; BounceMushroom pushes it away. It is left unset
			/// when the shake comes from shakeOnDamage.
			/// </summary>
			public WorldObject Initiator { get; set; }
		};
	}

	public static class Notify
	{
		public struct Died
		{
			/// <summary>
			/// Sent to every notification listener when a doodad enters Dying.
			/// </summary>
			public Doodad Doodad;
		};
	}

	protected class DoodadStateMachine : FXStateMachine
	{
		protected class Initialize : FXStateMachine.Initialize
		{
		    private static new void Handle(StateMachine.Instance instance, CommonMessages.InitializationCompleted msg)
		    {
		        // The base initialization handler runs first; the rigidbody is then made kinematic
		        // so physics does not move the doodad.
		        StateMachine.StateNextHandler(instance, ref msg);
		        var doodad = instance.User as Doodad;

		        // Turn off the rigidbody, should be kinematic
		        var rigidbody = doodad.GetComponent<Rigidbody2D>();
		        if (rigidbody != null)
		        {
		            rigidbody.isKinematic = true;
		        }
            }
        }
        
        protected class Active : FXStateMachine.Active
        {
             private static void Handle(StateMachine.Instance instance, Health.Notify.DamageReceived msg)
            {
                var doodad = instance.User as Doodad;
                if (doodad.hitSFX != null)
                {
                    Singleton<SoundManager>.Instance.PlaySoundAt(doodad.hitSFX, doodad.Root.TopDownPosition);
                }

                if (doodad.shakeOnDamage)
                {
                    doodad.SendMsg<Doodad.Messages.Shake>();
                }

                // Zero-damage hits still play the sound and may shake, but they do not flash.
                if (msg.ReceivedDamage.Info.Amount > 0)
                {
                    var hitFlashes = doodad.GetComponentsInChildrenPooled<HitFlash>( false );
                    foreach (var flash in hitFlashes)
                    {
                        flash.Flash();
                    }

                    // The pooled list from GetComponentsInChildrenPooled goes back to the pool
                    // once iterated.
                    ListPool.Free(hitFlashes);
                }

                // Death takes priority over the hit reaction; a living doodad without a Hit
                // animation stays in its current state.
                if (doodad.IsDead)
                {
                    instance.ChangeState<DoodadStateMachine.Dying>();
                }
                else if (doodad.HasAnim(AnimID.Hit))
                {
                    instance.ChangeState<Hit>();
                }
            }

            protected class Idle : FXStateMachine.Active.Idle
            {
                private static void Enter(StateMachine.Instance instance)
                {
                    // Idle acts as a container: entering it drops straight into IdleWithNoSpice,
                    // while Idle still handles Shake for both substates.
                    instance.ChangeState<IdleWithNoSpice>();
                }
                
                private static void Handle(StateMachine.Instance instance, Messages.Shake msg)
                {
                    // Without a Shake animation the state does not change, but the message still
                    // goes to the next handler.
                    if ((instance.User as Doodad).HasAnim(AnimID.Shake))
                    {
                        instance.ChangeState<Shake>();
                    }

                    StateMachine.StateNextHandler(instance, ref msg);
                }
                
                protected class IdleWithNoSpice : State
                {
                    private static void Enter(StateMachine.Instance instance)
                    {
                        var doodad = instance.User as Doodad;
                        if (doodad.HasAnim(FX.AnimID.IdleLoop))
                        {
                            doodad.PlayAnim(FX.AnimID.IdleLoop);
                        }

                        // A zero or negative upper bound starts no timer, so the doodad stays in
                        // the plain idle loop and spice idles never play.
                        if (doodad.randomIdleTime.Max > 0f)
                        {
                            // A fresh random delay is drawn each time the plain idle starts, so
                            // bounds of 2 to 5 give a different wait between 2 and 5 seconds
                            // before each spice.
                            doodad.Timers.StartTimer(TimerIDs.SpiceDelayComplete, doodad.randomIdleTime.GetRandomValueWithinBounds());
                        }
                    }
                    
                    private static void Handle(StateMachine.Instance instance, CommonMessages.TimerCompleted msg)
                    {
                        if (msg.TimerId == TimerIDs.SpiceDelayComplete)
                        {
                            instance.ChangeState<SpiceIdle>();
                        }
                        else
                        {
                            StateMachine.StateNextHandler(instance, ref msg);
                        }
                    }
                }

                protected class SpiceIdle : State
                {
                    private static void Enter(StateMachine.Instance instance)
                    {
                        PlayRandomSpiceIdle(instance);
                    }
                    
                    private static void Handle(StateMachine.Instance instance, CommonMessages.AnimationCompleted msg)
                    {
                        // Any animation completion returns to the plain idle, which draws a new
                        // delay.
                        instance.ChangeState<IdleWithNoSpice>();
                    }
                    
                    private static void PlayRandomSpiceIdle(StateMachine.Instance instance)
                    {
                        var doodad = instance.User as Doodad;
                        var spicyIdles = new List<AnimID>( );

                        if (doodad.HasAnim(AnimID.SpiceA))
                        {
                            spicyIdles.Add(AnimID.SpiceA);
                        }

                        if (doodad.HasAnim(AnimID.SpiceB))
                        {
                            spicyIdles.Add(AnimID.SpiceB);
                        }

                        if (spicyIdles.Count > 0)
                        {
                            // Picks uniformly among the available spices; the int overload of
                            // Random.Range excludes its upper bound, so idx runs from 0 to Count -
                            // 1.
                            int idx = UnityEngine.Random.Range(0, spicyIdles.Count);
                            doodad.PlayAnim(spicyIdles[idx]);
                        }
                    }
                }
            }

            protected class Shake : State
            {
                // Fires when entering by any manner
                private static void PerformEnter(StateMachine.Instance instance)
                {
                    (instance.User as Doodad).PlayAnim(AnimID.Shake);
                }

                // Fires when state is entered from a different state
                private static new void Enter(StateMachine.Instance instance)
                {
                    PerformEnter(instance);
                }

                // Fires when shaking
                private static void Handle(StateMachine.Instance instance, Messages.Shake msg)
                {
                    // Shaking again while already shaking restarts the animation in place instead
                    // of re-entering the state.
                    PerformEnter(instance);
                    StateMachine.StateNextHandler(instance, ref msg);
                }

                // Fires when the state is shaken and eventually comes to rest
                private static void Handle(StateMachine.Instance instance, CommonMessages.AnimationCompleted msg)
                {
                    // Returns to Idle, which forwards into IdleWithNoSpice and restarts the spice
                    // timer.
                    instance.ChangeState<Idle>();
                }
            }
            
            protected class Hit : State
            {
                private static void Enter( StateMachine.Instance instance )
                {
                    ( instance.User as Doodad ).PlayAnim( AnimID.Hit );
                }
                
                private static void Handle(StateMachine.Instance instance, CommonMessages.AnimationCompleted msg)
                {
                    instance.ChangeState<Idle>();
                }
            }
        }

        protected class Dying : FXStateMachine.Dying
        {
            private static new void Enter(StateMachine.Instance instance)
            {
                var doodad = instance.User as Doodad;
                // Listeners are notified before loot drops and before collision is turned off.
                doodad.NotificationListeners.SendMessageToAll(new Doodad.Notify.Died()
                {
                    Doodad = doodad
                });

                doodad.DropLoot();

                // With KeepWorldfeelWhenDead set, collision and shadow stay on after death.
                if (!doodad.KeepWorldfeelWhenDead)
                {
                    doodad.SetCollisionEnabled(false);
                    doodad.SetShadowEnabled(false);
                }
            }

            /// <summary>
            /// Reviving is also accepted during Dying, before Dead is reached.
            /// </summary>
            private static void Handle(StateMachine.Instance instance, Messages.Revive msg)
            {
                (instance.User as Doodad).HandleRevive();
                // HandleRevive heals to full before the state change, so Active starts with a
                // living doodad.
                instance.ChangeState<DoodadStateMachine.Active>();
            }
        }

        protected class Dead : FXStateMachine.Dead
        {
            private static new void Enter(StateMachine.Instance instance)
            {
                var doodad = instance.User as Doodad;

                if (doodad.autoRevive)
                {
                    // Adds up to 0.2 seconds of jitter either way, so a revivalDelay of 3 fires
                    // somewhere between 2.8 and 3.2 seconds.
                    float noise = UnityEngine.Random.Range(-0.2f, 0.2f);
                    doodad.Timers.StartTimer(TimerIDs.AutoReviveDelayComplete, doodad.revivalDelay + noise);
                }

                // A DoorSpawner on the same object spawns its door each time the doodad enters
                // Dead, whether or not auto-revive is on.
                var spawner = doodad.gameObject.GetComponent<DoorSpawner>();
                if (spawner != null)
                {
                    spawner.SpawnDoor();
                }
            }

            private static void Handle(StateMachine.Instance instance, CommonMessages.TimerCompleted msg)
            {
                if (msg.TimerId == TimerIDs.AutoReviveDelayComplete)
                {
                    var doodad = instance.User as Doodad;
                    if (doodad.AreAutoReviveRequirementsMet())
                    {
                        doodad.SendMsg<Messages.Revive>();
                    }
                    else
                    {
                        // While blocked, the requirement check repeats every second until it
                        // passes.
                        doodad.Timers.StartTimer(TimerIDs.AutoReviveDelayComplete, 1f);
                    }
                }
                else
                {
                    StateMachine.StateNextHandler(instance, ref msg);
                }
            }

            private static void Handle(StateMachine.Instance instance, Messages.Revive msg)
            {
                (instance.User as Doodad).HandleRevive();
                instance.ChangeState<DoodadStateMachine.Active>();
            }
        }
    }

    [HeaderAttribute("Doodad")]
    [SerializeField, EmbeddedInspector(false)]
    private HealthConfig healthConfig;
    
    [SerializeField, Tooltip("Settings for Doodads with physics controllers.")]
    private PhysicsSettings physicsSettings;

    [SerializeField, Tooltip("Specify the random range for idle time. Doodad will play a spice idle after this time.")]
    private FloatBounds randomIdleTime;

    [SerializeField,
     Tooltip("Optional trigger script that allows the Doodad to receive Shake messages.")]
    private Trigger shakeTrigger;

    [SerializeField, Tooltip("Set the doodad to die when a shake trigger is triggered."),
     ConditionalShow("shakeTrigger", true, true)]
    private bool dieOnShake;

    [SerializeField, Tooltip("Set the doodad to shake when taking damage.")]
    private bool shakeOnDamage;

    [SerializeField, Tooltip("SoundEffect to play when this Doodad is hit.")]
    private SoundEffect hitSFX;

    [SerializeField, Tooltip("Flag that determines whether or not this Doodad should automatically revive itself.")]
    private bool autoRevive;

    [SerializeField,
     Tooltip(
         "Flag the doodad to not play its spawn animation on the first time through the state. This is for placed objects that should already be idle when you see them.")]
    private bool skipFirstSpawn;

    [SerializeField, ConditionalShow("autoRevive", true),
     Tooltip("If flagged to automatically revive, how long to stay dead before reviving.")]
    private float revivalDelay;

    [SerializeField, ConditionalShow("autoRevive", true),
     Tooltip("If flagged to automatically revive, whether or not to revive if overlapping collision is present.")]
    private bool delayRevivalForCollisions;

    /// <summary>
    /// Timer IDs
    /// </summary>
    protected static class TimerIDs
    {
        public const string SpiceDelayComplete = "SpiceDelayComplete";
        public const string AutoReviveDelayComplete = "AutoReviveDelayComplete";
    }

    [Serializable]
    protected struct PhysicsSettings
    {
        [SerializeField, Tooltip("Flags whether this Doodad should die when it hits the ground or not.")]
        public bool DieOnHitGround;

        [SerializeField, Tooltip("An FX prefab to spawn when this Doodad hits the ground.")]
        public FX HitGroundFXPrefab;
    }

    /// <summary>
    /// Null when no healthConfig is assigned; IsDead and CurrentHealthPercentage look the component
    /// up directly instead of using this property.
    /// </summary>
    public HealthUser HealthUser { get; private set; }

    public bool IsDead
    {
        get
        {
            var healthUser = GetComponent<HealthUser>();
            // A doodad with no HealthUser is never reported dead.
            return healthUser != null && healthUser.Health.IsDead;
        }
    }

    public float CurrentHealthPercentage
    {
        get
        {
            var healthUser = GetComponent<HealthUser>();
            if (healthUser != null)
            {
                return healthUser.Health.CurrentHealthPercentage;
            }
            else
            {
                // Without health, the doodad reports full health.
                return 1f;
            }
        }
    }

    /// <summary>
    /// A doodad flagged to skip its first spawn skips its spawn animation the first time only;
    /// later revives play it.
    /// </summary>
    protected override bool ShouldFastForwardSpawn => base.ShouldFastForwardSpawn || (!HasSpawned && skipFirstSpawn);

    protected override void Initialize()
    {
        base.Initialize(  );
        InitializeHealth();
        InitializeShakeTrigger();
    }

    protected override void LateInitialize()
    {
        base.LateInitialize();

        var controller = GetComponent<BaseController2D>();
        if (controller)
        {
            // The handler is registered only when a BaseController2D is present; OnHitGround still
            // checks that the sender belongs to this doodad.
            controller.HitGround += OnHitGround;
        }
    }
    
    protected virtual void HandleRevive()
    {
        // GetExpectedComponent means revival expects a HealthUser to exist.
        var health = this.GetExpectedComponent<HealthUser>().Health;
        // Healing by MaxHealth brings any current value back to full.
        health.Heal(health.MaxHealth);
        SetCollisionEnabled(true);
        SetShadowEnabled(true);
    }

    protected virtual void DropLoot()
    {
        var lootDropper = GetComponent<LootDropper>();
        if (lootDropper != null)
        {
            // Loot drops from the center-of-mass node with fixed bounds of 7 to 20 passed to the
            // dropper.
            lootDropper.DropLoot(CenterOfMassNode, new FloatBounds(7, 20));
        }
    }

    private void InitializeHealth()
    {
        if (healthConfig != null)
        {
            HealthUser = HealthUser.CreateComponent(this, healthConfig);
        }
    }

    private void InitializeShakeTrigger()
    {
        if (shakeTrigger != null)
        {
            shakeTrigger.EnterEvent.AddListener(SendShakeMessage);
            // The Die listener is added after the Shake listener, so a triggering collider sends
            // Shake first and then Die.
            if (dieOnShake)
            {
                shakeTrigger.EnterEvent.AddListener(SendDieMessage);
            }

            shakeTrigger.gameObject.layer = 17;
        }
    }

    private void SendShakeMessage(Collider2D other)
    {
        SendMsg(new Messages.Shake
        {
            Initiator = other.GetMasterWorldObject()
        });
    }
    
    private void SendDieMessage(Collider2D other)
    {
        SendMsg<FX.Messages.Die>();
    }

    [SuppressMessage( "ReSharper", "UnusedMember.Local" )]
    private void OnHitGround( object sender, BaseController2D.HitGroundEventArgs e )
    {
        var worldObject = ( ( BaseController2D )sender ).GetExpectedComponent<WorldObject>( );
        // Ground hits reported for any other object are ignored.
        if ( worldObject == this )
        {
            if ( physicsSettings.DieOnHitGround )
            {
                worldObject.SendMsg<FX.Messages.Die>( );
            }

            if ( physicsSettings.HitGroundFXPrefab != null )
            {
                // Spawned at the reported hit point with the same -90 argument BounceMushroom uses
                // for its FX.
                Spawn2D(physicsSettings.HitGroundFXPrefab, e.HitPosition2D, -90);
            }
        }
    }
    
    private bool AreAutoReviveRequirementsMet()
    {
        if (delayRevivalForCollisions && autoRevive)
        {
            // Contacts are gathered with collision switched on for the query, then collision is
            // switched off again before the results are checked.
            SetCollisionEnabled(true);
            var contacts = GetContacts();
            SetCollisionEnabled(false);

            var type = GetType();
            foreach (var contact in contacts)
            {
                var worldObject = contact.GetMasterWorldObject();
                // Overlaps with objects of this same doodad type do not block revival; any other
                // world object does, and this early return also frees the pooled list.
                if (worldObject != null && worldObject.GetType() != type)
                {
                    ListPool.Free(contacts);
                    return false;
                }
            }

            ListPool.Free(contacts);
        }

        // Without delayRevivalForCollisions the result is just the autoRevive flag.
        return autoRevive;
    }

    /// <summary>
    /// Conditional on UNITY_EDITOR, so calls to this method are dropped from builds without that
    /// symbol.
    /// </summary>
    [Conditional("UNITY_EDITOR")]
    private void ErrorForRootColliders()
    {
        if (GetComponent<Collider2D>() != null)
        {
            string message = $"{nameof(Doodad)} has its collider at its root. " +
                             $"This may cause performance issues due to collision detection";
            Debug.LogError(message, this);
        }
    }
}
