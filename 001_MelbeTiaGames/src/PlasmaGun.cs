/*
 * Gun that charges in discrete levels during warm-up, from 1 up to NumChargeLevels. Entering
 * warm-up sets level 1 and starts a ChargeLeveledUp timer. Each time the timer completes, the
 * level rises, the charge FX is swapped and the owner is notified; below the top level, the
 * level-up anim also plays and the timer restarts. The level at fire time sets the projectile's
 * strength and level, and the strength is stored so the DamageSent handler scales reported damage
 * by it. Warm-up exit clears the charge FX and replaces the charge loop sound with the end sound.
 */
using DG.Tweening;
using MelbeTiaGames.StateMachine;
using MelbeTiaGames.Tools;
using UnityEngine;

public partial class PlasmaGun : Gun
{
    private const int NumChargeLevels = 3;

    [Header("Plasma Gun")]
    [SerializeField]
    [Tooltip("The amount of time it takes to fully charge-up the gun.")]
    private float fullChargeTime;

    [NotNull]
    [SerializeField]
    [Tooltip("FX to spawn as the gun's charge-up FX per ChargeLevel.")]
    private FX[] chargeFXPrefabs;

    [NotNull]
    [SerializeField]
    [Tooltip("SFX loop to play when the gun is charging.")]
    private SoundEffect chargeLoopSFX;

    [NotNull]
    [SerializeField]
    [Tooltip("SFX loop to play when the gun is charging.")]
    private SoundEffect chargeEndSFX;

    private FX currentChargeFX;
    private SoundInstance activeChargeLoopSFX;

    public int CurrentChargeLevel
    {
        get;
        private set;
    }

    public float LastFiredStrengthHACK
    {
        get;
        private set;
    }

    /// <summary>
    /// Same value as the fired strength, e.g. level 2 gives 2 / 3 ≈ 0.667.
    /// </summary>
    public override float CurrentChargePercentage => this.CurrentChargeLevel / (float)NumChargeLevels;

    /// <summary>
    /// Each level takes an equal share, e.g. fullChargeTime 3 gives one second per level; since
    /// level 1 is reached immediately, the top level is reached 2 seconds after warm-up starts.
    /// </summary>
    private float TimePerChargeLevel => this.fullChargeTime / NumChargeLevels;

    protected override Projectile SpawnProjectile()
    {
        var strength = this.CurrentChargeLevel / (float)PlasmaGun.NumChargeLevels;
        // Stored before spawning so the DamageSent handler can scale damage by the level the shot
        // was fired at.
        this.LastFiredStrengthHACK = strength;
        var proj = (PlasmaGunProjectile)base.SpawnProjectile();
        proj.Strength = strength;
        proj.ChargeLevel = this.CurrentChargeLevel;

        return proj;
    }

    private void RefreshChargeFXForCurrentLevel()
    {
        // Kill the old charge effect first.
        if (this.currentChargeFX != null)
        {
            this.currentChargeFX.SendMsg(default(FX.Messages.Die));
            this.currentChargeFX = null;
        }

        // Charge FX is 1-offset, consider only middle and highs to be FX here. Level 1 has no special FX.
        int fxToSpawnIndex = this.CurrentChargeLevel - 2;
        // Out-of-range indices, such as level 1's -1 or an array shorter than the level count,
        // spawn no FX, but the old FX has still been removed.
        if (fxToSpawnIndex >= 0 && fxToSpawnIndex < this.chargeFXPrefabs.Length)
        {
            var stageConfig = this.CurrentUseConfig.WarmUpStageConfig.ItemConfig;
            stageConfig.StageFXPrefab = this.chargeFXPrefabs[fxToSpawnIndex];
            this.currentChargeFX = this.SpawnFXFromStageConfig(stageConfig);
        }
    }

    protected class PlasmaGunStateMachine : Gun.GunStateMachine
    {
        protected class Equipped : Gun.GunStateMachine.Equipped
        {
            private static void Handle(StateMachine.Instance instance, Health.Notify.DamageSent msg)
            {
                var gun = (PlasmaGun)instance.User;
                // E.g. 30 base damage fired at level 1 becomes 30 × 1/3 = 10.
                msg.SentDamage.Info.Amount *= gun.LastFiredStrengthHACK;
            }

            protected class WarmingUp : Item.ItemStateMachine.Equipped.WarmingUp
            {
                private static void Enter(StateMachine.Instance instance)
                {
                    var gun = (PlasmaGun)instance.User;
                    // Charging starts at level 1 immediately, with the first level-up timer
                    // running from this point.
                    gun.CurrentChargeLevel = 1;
                    gun.RefreshChargeFXForCurrentLevel();
                    gun.Timers.StartTimer(TimerIDs.ChargeLeveledUp, gun.TimePerChargeLevel);

                    gun.activeChargeLoopSFX = Singleton<SoundManager>.Instance.PlaySoundOn(gun.chargeLoopSFX, gun, NodeID.Root);
                }

                private static void Exit(StateMachine.Instance instance)
                {
                    var gun = (PlasmaGun)instance.User;
                    if (gun.currentChargeFX != null)
                    {
                        gun.currentChargeFX.SendMsg(default(FX.Messages.Die));
                        gun.currentChargeFX = null;
                    }

                    if (gun.activeChargeLoopSFX != null)
                    {
                        gun.activeChargeLoopSFX.Stop();
                        gun.activeChargeLoopSFX = null;

                        // The end sound plays only when a charge loop was active.
                        Singleton<SoundManager>.Instance.PlaySoundOn(gun.chargeEndSFX, gun, NodeID.Root);
                    }
                }

                private static void Handle(StateMachine.Instance instance, CommonMessages.TimerCompleted msg)
                {
                    if (msg.TimerId == TimerIDs.ChargeLeveledUp)
                    {
                        var gun = (PlasmaGun)instance.User;
                        // Refreshing after the increment kills the previous level's FX before
                        // spawning the FX for the new level.
                        gun.CurrentChargeLevel++;
                        gun.RefreshChargeFXForCurrentLevel();

                        // Send event to Hub (and rest of game) that we have reached a new charge level.
                        gun.Owner.SendMsg(default(PlasmaGun.Notify.ChargeLeveledUp));

                        // At the top level no timer is restarted, so the level stops rising there.
                        if (gun.CurrentChargeLevel < PlasmaGun.NumChargeLevels)
                        {
                            gun.PlayAnim(AnimID.LevelUp);

                            // Kick off the next charge.
                            gun.Timers.StartTimer(TimerIDs.ChargeLeveledUp, gun.TimePerChargeLevel);
                        }
                    }
                    else
                    {
                        StateMachine.StateNextHandler(instance, ref msg);
                    }
                }

                private static void Handle(StateMachine.Instance instance, CommonMessages.AnimationCompleted msg)
                {
                    var gun = (PlasmaGun)instance.User;

                    // Level 2 loops the medium charge anim; every other level loops the high one.
                    AnimID animToPlay = gun.CurrentChargeLevel == 2 ? AnimID.WarmUpMedLoop : AnimID.WarmUpHighLoop;
                    gun.PlayAnim(animToPlay);
                }
            }
        }
    }

    protected enum AnimID
    {
        WarmUpMedLoop,
        WarmUpHighLoop,
        LevelUp,
    }

    protected static class TimerIDs
    {
        public const string ChargeLeveledUp = "ChargeLeveledUp";
    }

    public enum UserAnimID
    {
        PlasmaAimLoop,
        PlasmaChargeLowLoop,
        PlasmaChargeMedLoop,
        PlasmaChargeHighLoop,
        PlasmaLevelUp,
        PlasmaShoot,
        PlasmaHoldLoopCharged,
        PlasmaMoveLoopCharged,
    }
}
