/*
 * Charge-and-release gun with a minimum charge, a perfect-shot window and charge-scaled damage.
 * Entering warm-up resets the ChargingStarted time-since and starts timers whose completions
 * attach the minimum-charge FX, then open the perfect window (FX, strong warm-up anim, owner
 * notice) and later remove that window's FX. Releasing before minChargeTime cancels the use and
 * returns to idle without firing. Otherwise the shot's strength, damage scale and perfect flag are
 * read from the elapsed charge time when the projectile spawns, and they are stored so the
 * DamageSent handler can scale the reported damage.
 */
using System.Collections.Generic;
using DG.Tweening;
using MelbeTiaGames.StateMachine;
using MelbeTiaGames.Tools;
using UnityEngine;

public partial class LightningGun : Gun
{
    /// <summary>
    /// Strength range for imperfect shots: 0.25 with no charge, rising to 0.8 at fullChargeTime or
    /// beyond.
    /// </summary>
    private const float MinStrength = 0.25f;
    private const float MaxImperfectStrength = 0.8f;
    /// <summary>
    /// Only straight-up facing draws this gun behind the owner, a narrower set than the base one.
    /// </summary>
    private static readonly HashSet<BlendDirection> directionsToSortBehind = new HashSet<BlendDirection>
    {
        BlendDirection.Up
    };

    [Header("Lightning Gun")]
    [SerializeField]
    [Tooltip("The amount of charge time that the gun requires to even fire at all.")]
    private float minChargeTime;

    [SerializeField]
    [Tooltip("The amount of charge time that results in the gun being fully charged.")]
    private float fullChargeTime;

    [SerializeField]
    [Tooltip("SFX to play when the gun is charging.")]
    private SoundEffect chargeSFX;

    [SerializeField]
    [Tooltip("The charge time window for a perfect shot.")]
    private FloatBounds perfectShotWindow;

    [SerializeField]
    [Tooltip("The amount to scale damage by for a perfect shot.")]
    private float perfectShotDamageScalar;

    [SerializeField]
    [Tooltip("Extra FX to spawn when the charge up time has met the minimum.")]
    private FX minimumChargeUpFXPrefab;

    [SerializeField]
    [Tooltip("Extra FX to spawn when the perfect shot window is active.")]
    private FX perfectShotChargeFXPrefab;

    [SerializeField]
    [Tooltip("Extra FX to spawn when the gun is shot during its perfect shot window.")]
    private FX perfectShotFireFXPrefab;

    [SerializeField]
    [Tooltip("Extra SFX to play when the gun's trigger is released before the min charge time.")]
    private SoundEffect failedShotFireSFX;

    [SerializeField]
    [Tooltip("HACK: Extra laser FX to spawn to bridge between Gun and Proj. Ideally, proj shouldn't be needed, and just use laser.")]
    private FXLaser hackExtraLaserFXPrefab;

    /// <summary>
    /// Set when the perfect window opens so that finished warm-up animations loop the strong
    /// variant.
    /// </summary>
    private bool hasPlayedStrongWarmUpAnim;
    /// <summary>
    /// Handles to the spawned charge FX and sound, held so warm-up exit can kill or stop them; null
    /// when none is active.
    /// </summary>
    private FX minimumChargeUpFX;
    private FX perfectShotWindowFX;
    private SoundInstance activeChargeSFX;

    public override float CurrentChargePercentage
    {
        get
        {
            // E.g. with fullChargeTime 1.5 and a window of 1.0–1.3: 0.75s charged gives Lerp(0.25,
            // 0.8, 0.5) = 0.525, 1.1s is perfect and returns 1, and 2s clamps to 0.8.
            float chargingTime = this.TimeSinces[TimeSince.ChargingStarted];

            // A perfect shot always fires at full strength.
            if (this.IsCurrentShotPerfect())
            {
                return 1.0f;
            }

            // Linear from MinStrength to MaxImperfectStrength over fullChargeTime; anything past it
            // is clamped to MaxImperfectStrength.
            return Mathf.Lerp(MinStrength, MaxImperfectStrength, Mathf.InverseLerp(0.0f, this.fullChargeTime, chargingTime));
        }
    }

    /// <summary>
    /// Strength and damage scale captured at the last spawn; the DamageSent handler multiplies
    /// damage by both.
    /// </summary>
    public float LastFiredStrengthHACK
    {
        get;
        private set;
    }

    public float LastFirePerfectDamageScaleHACK
    {
        get;
        private set;
    }

    protected override HashSet<BlendDirection> DirectionsToSortBehind => LightningGun.directionsToSortBehind;

    protected override System.Enum ExecuteAnimID
    {
        get
        {
            // A perfect shot swaps in the strong execute animation; otherwise the item's default
            // animation is used.
            if (this.IsCurrentShotPerfect())
            {
                return AnimID.ExecuteStrong;
            }
            else
            {
                return base.ExecuteAnimID;
            }
        }
    }

    /// <summary>
    /// Fires from this gun's own FX0 node rather than from the base class's use-config stage FX
    /// node.
    /// </summary>
    protected override Node FireNode => this.FindNodeByID(NodeID.FX0);

    protected override Projectile SpawnProjectile()
    {
        // Perfectness is sampled once so the damage scale and the perfect flag agree; strength is
        // read again through CurrentChargePercentage.
        bool isPerfectShot = this.IsCurrentShotPerfect();
        float scalar = isPerfectShot ? this.perfectShotDamageScalar : 1.0f;
        var proj = (LightningGunProjectile)base.SpawnProjectile();
        proj.Strength = this.CurrentChargePercentage;
        proj.DamageScale = scalar;
        proj.IsPerfectShot = isPerfectShot;

        // Stored for the DamageSent handler, which scales damage by these values rather than
        // recomputing them from the charge clock.
        this.LastFiredStrengthHACK = CurrentChargePercentage;
        this.LastFirePerfectDamageScaleHACK = scalar;

        if (isPerfectShot && this.perfectShotFireFXPrefab != null)
        {
            var stageConfig = this.CurrentUseConfig.ExecuteStageConfig.ItemConfig;
            // The execute stage config's FX prefab is replaced with the perfect-fire FX before
            // that FX is spawned.
            stageConfig.StageFXPrefab = this.perfectShotFireFXPrefab;

            // Spawn FX directly instead of a particularl stage FX in the use config, so we get a one-off.
            this.SpawnFXFromStageConfig(stageConfig);
        }

        // Spawn extra, non-registered FX (like a laser beam or warmup FX)
        if (this.hackExtraLaserFXPrefab != null)
        {
            // The laser FX is spawned at the projectile's position with a -90 rotation, and the
            // projectile root is set as its target.
            WorldObject.Spawn2D(this.hackExtraLaserFXPrefab, proj.Root.TopDownPosition, -90.0f).SetTarget(proj.Root);
        }

        return proj;
    }

    private bool IsMinimumChargeMet()
    {
        float chargingTime = this.TimeSinces[TimeSince.ChargingStarted];
        // Compared with the time elapsed since charging started, which warm-up entry resets to
        // zero.
        return chargingTime >= this.minChargeTime;
    }

    private bool IsCurrentShotPerfect()
    {
        float chargingTime = this.TimeSinces[TimeSince.ChargingStarted];
        return this.perfectShotWindow.IsValueWithinBounds(chargingTime);
    }

    protected class LightningGunStateMachine : Gun.GunStateMachine
    {
        protected class Equipped : Gun.GunStateMachine.Equipped
        {
            private static void Handle(StateMachine.Instance instance, Health.Notify.DamageSent msg)
            {
                // Do our damage scaling (horrible implementation, by quickly tweaking in for the milestone)
                var gun = (LightningGun)instance.User;
                // Damage becomes base × charge percentage × perfect-shot scalar; e.g. a perfect shot
                // gives 10 × 1 × 2 = 20.
                msg.SentDamage.Info.Amount *= gun.LastFiredStrengthHACK * gun.LastFirePerfectDamageScaleHACK;
            }

            private static void Handle(StateMachine.Instance instance, Item.Messages.PreBeginExecution msg)
            {
                // Choose the execution anim based on perfect shot.
                var gun = (LightningGun)instance.User;
                var useConfig = gun.CurrentUseConfig;
                var stageConfig = useConfig.ExecuteStageConfig;
                // Runs before execution begins, so the owner's shoot animation (strong or normal)
                // is chosen by the same perfect check used at spawn.
                stageConfig.UserConfig.UserAnim = gun.IsCurrentShotPerfect() ? Hero.LightningGunUserAnimID.LtgShootStrong : Hero.LightningGunUserAnimID.LtgShoot;
                // The edited stage config is assigned back onto the use config so the chosen
                // animation is kept.
                useConfig.ExecuteStageConfig = stageConfig;
                StateMachine.StateNextHandler(instance, ref msg);
            }

            protected class WarmingUp : Gun.GunStateMachine.Equipped.WarmingUp
            {
                private static void Enter(StateMachine.Instance instance)
                {
                    var gun = (LightningGun)instance.User;

                    // Each warm-up starts fresh: the strong-anim flag is cleared, the charge clock
                    // is zeroed, and both threshold timers run from this moment.
                    gun.hasPlayedStrongWarmUpAnim = false;
                    gun.TimeSinces[TimeSince.ChargingStarted] = 0.0f;
                    gun.Timers.StartTimer(TimerIDs.MinimumChargeTimeStarted, gun.minChargeTime);
                    // The perfect window opens after perfectShotWindow.Min; the timer that closes
                    // it starts only once the window has opened.
                    gun.Timers.StartTimer(TimerIDs.PerfectShotWindowStarted, gun.perfectShotWindow.Min);
                    gun.activeChargeSFX = Singleton<SoundManager>.Instance.PlaySoundOn(gun.chargeSFX, gun, NodeID.Root);
                }

                private static void Exit(StateMachine.Instance instance)
                {
                    var gun = (LightningGun)instance.User;

                    // Kill any extra FX we might have spawned waiting for perfect shot.
                    if (gun.minimumChargeUpFX != null)
                    {
                        gun.minimumChargeUpFX.SendMsg(default(FX.Messages.Die));
                        gun.minimumChargeUpFX = null;
                    }

                    if (gun.perfectShotWindowFX != null)
                    {
                        gun.perfectShotWindowFX.SendMsg(default(FX.Messages.Die));
                        gun.perfectShotWindowFX = null;
                    }

                    // Exit runs for both fired and cancelled charges, stopping the charge sound
                    // along with the FX.
                    if (gun.activeChargeSFX != null)
                    {
                        gun.activeChargeSFX.Stop();
                        gun.activeChargeSFX = null;
                    }
                }

                private static void Handle(StateMachine.Instance instance, CommonMessages.TimerCompleted msg)
                {
                    if (msg.TimerId == TimerIDs.MinimumChargeTimeStarted)
                    {
                        var gun = (LightningGun)instance.User;
                        var useConfig = gun.CurrentUseConfig;

                        // Spawn the fx for the charge-up process.
                        if (gun.minimumChargeUpFXPrefab != null)
                        {
                            Node stageFXNode = gun.Root.FindNodeByID(useConfig.WarmUpStageConfig.ItemConfig.StageFXNode);
                            gun.minimumChargeUpFX = gun.SpawnFX(gun.minimumChargeUpFXPrefab, stageFXNode.transform, attachToParent: true);
                        }
                    }
                    else if (msg.TimerId == TimerIDs.PerfectShotWindowStarted)
                    {
                        var gun = (LightningGun)instance.User;
                        var useConfig = gun.CurrentUseConfig;

                        // Spawn the fx signifying the start of the perfect shot window.
                        if (gun.perfectShotChargeFXPrefab != null)
                        {
                            Node stageFXNode = gun.Root.FindNodeByID(useConfig.WarmUpStageConfig.ItemConfig.StageFXNode);
                            gun.perfectShotWindowFX = gun.SpawnFX(gun.perfectShotChargeFXPrefab, stageFXNode.transform, attachToParent: true);
                        }

                        // Kick-off the timer for the perfect shot window to close.
                        float perfectShotWindowSize = gun.perfectShotWindow.Max - gun.perfectShotWindow.Min;
                        // E.g. a 1.0–1.3 window closes 0.3s after it opens; closing only removes
                        // the window FX.
                        gun.Timers.StartTimer(TimerIDs.PerfectShotWindowEnded, perfectShotWindowSize);

                        // Play an animation to kick it off
                        gun.PlayAnim(AnimID.WarmUpStrong);
                        gun.hasPlayedStrongWarmUpAnim = true;

                        gun.Owner.SendMsg(default(LightningGun.Notify.PerfectWindowStarted));
                    }
                    else if (msg.TimerId == TimerIDs.PerfectShotWindowEnded)
                    {
                        var gun = (LightningGun)instance.User;
                        if (gun.perfectShotWindowFX != null)
                        {
                            gun.perfectShotWindowFX.SendMsg(default(FX.Messages.Die));
                            gun.perfectShotWindowFX = null;
                        }
                    }
                    else
                    {
                        // Timer IDs that this gun does not own continue to the base warm-up
                        // handlers.
                        StateMachine.StateNextHandler(instance, ref msg);
                    }
                }

                private static void Handle(StateMachine.Instance instance, Item.Messages.BeginExecution msg)
                {
                    var gun = (LightningGun)instance.User;

                    // When the trigger is released before minChargeTime, the message is not
                    // forwarded, so this gun does not go on to execute.
                    if (!gun.IsMinimumChargeMet())
                    {
                        // Cancel without firing
                        if (gun.failedShotFireSFX != null)
                        {
                            Singleton<SoundManager>.Instance.PlaySoundOn(gun.failedShotFireSFX, gun.Owner, NodeID.Root);
                        }

                        // The owner is told that this item cancelled the use, and then the state
                        // machine jumps straight to equipped idle.
                        gun.Owner.SendMsg(new Item.Notify.UseCancelledFromItem
                        {
                            Item = gun,
                        });

                        // Go right into idle it seems.
                        StateMachine.ChangeState<Item.ItemStateMachine.Equipped.Idle>(instance);
                    }
                    else
                    {
                        StateMachine.StateNextHandler(instance, ref msg);
                    }
                }

                private static void Handle(StateMachine.Instance instance, CommonMessages.AnimationCompleted msg)
                {
                    var gun = (LightningGun)instance.User;
                    // Any warm-up animation that finishes is replaced by a loop; once the perfect
                    // window has opened, the strong loop is chosen.
                    if (gun.hasPlayedStrongWarmUpAnim)
                    {
                        gun.PlayAnim(AnimID.WarmUpStrongLoop);
                    }
                    else
                    {
                        gun.PlayAnim(AnimID.WarmUpLoop);
                    }

                    StateMachine.StateNextHandler(instance, ref msg);
                }
            }

            protected class Execute : Gun.GunStateMachine.Equipped.Execute
            {
                private static void Enter(StateMachine.Instance instance)
                {
                }
            }
        }
    }

    protected static class TimeSince
    {
        /// <summary>
        /// Key into TimeSinces for the elapsed charge time, which the charge, minimum and perfect
        /// checks all read.
        /// </summary>
        public const string ChargingStarted = "ChargingStarted";
    }

    protected static class TimerIDs
    {
        public const string MinimumChargeTimeStarted = "MinimumChargeTimeStarted";
        public const string PerfectShotWindowStarted = "PerfectShotWindowStarted";
        public const string PerfectShotWindowEnded = "PerfectShotWindowEnded";
    }

    protected enum AnimID
    {
        WarmUpLoop,
        WarmUpStrong,
        WarmUpStrongLoop,
        ExecuteStrong,
    }
}
