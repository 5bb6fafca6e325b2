/*
 * Charged gun whose charge speeds up its projectiles. Warm-up starts a ChargeUpComplete timer of
 * fullChargeTime and a charge sound that warm-up exit stops. At fire time the charge fraction is
 * read from that timer's remaining time. The fraction scales the projectile's speed in
 * BuildProjectileConfig and is also handed to the projectile.
 */
using DG.Tweening;
using MelbeTiaGames.StateMachine;
using MelbeTiaGames.Tools;
using UnityEngine;

public class PeaShooters : Gun
{
    [Header("PeaShooters")]
    [SerializeField]
    [Tooltip("SFX to play when the gun is charging.")]
    private SoundEffect chargeSFX;

    [SerializeField]
    [Tooltip("The amount of time needed to fully-charge this gun.")]
    private float fullChargeTime;

    [SerializeField]
    [Tooltip("The amount to scale the speed of this gun's projectiles by when the charge amount is 0.0 (none).")]
    private float minSpeedScale;

    [SerializeField]
    [Tooltip("The amount to scale the speed of this gun's projectiles by when the charge amount is 1.0 (full).")]
    private float maxSpeedScale;

    private SoundInstance activeChargeSFX;

    public override float CurrentChargePercentage
    {
        get
        {
            float remainingChargeUpTime = this.Timers.GetTimeRemaining(TimerIDs.ChargeUpComplete);
            // E.g. fullChargeTime 2 with 0.5s left gives 0.75; clamping keeps the result within
            // 0–1.
            float scaledGoodChargeTime = 1.0f - (remainingChargeUpTime / this.fullChargeTime);
            return Mathf.Clamp01(scaledGoodChargeTime);
        }
    }

    protected override Projectile SpawnProjectile()
    {
        // base.SpawnProjectile calls the overridden BuildProjectileConfig, so the speed scaling is
        // already applied by the time ChargePercent is set.
        var proj = (PeaShooterProjectile)base.SpawnProjectile();
        proj.ChargePercent = this.CurrentChargePercentage;
        return proj;
    }

    protected override global::Projectile.Configuration BuildProjectileConfig()
    {
        var config = base.BuildProjectileConfig();
        // E.g. minSpeedScale 0.5, maxSpeedScale 2 and a charge of 0.75 give a scale of 1.625,
        // which turns a base speed of 10 into 16.25.
        float scale = Mathf.Lerp(this.minSpeedScale, this.maxSpeedScale, this.CurrentChargePercentage);
        float castingSpeed = config.ControllerConfig.SpeedXY * scale;
        // The controller config is modified and then assigned back onto the projectile config.
        var controllerConfig = config.ControllerConfig;
        controllerConfig.SpeedXY = castingSpeed;
        config.ControllerConfig = controllerConfig;
        return config;
    }

    protected class PeaShootersStateMachine : Gun.GunStateMachine
    {
        protected class Equipped : Gun.GunStateMachine.Equipped
        {
            protected class WarmingUp : Item.ItemStateMachine.Equipped.WarmingUp
            {
                private static void Enter(StateMachine.Instance instance)
                {
                    var gun = (PeaShooters)instance.User;
                    gun.Timers.StartTimer(TimerIDs.ChargeUpComplete, gun.fullChargeTime);

                    gun.activeChargeSFX = Singleton<SoundManager>.Instance.PlaySoundOn(gun.chargeSFX, gun, NodeID.Root);
                }

                private static void Exit(StateMachine.Instance instance)
                {
                    var gun = (PeaShooters)instance.User;
                    if (gun.activeChargeSFX != null)
                    {
                        gun.activeChargeSFX.Stop();
                        gun.activeChargeSFX = null;
                    }
                }
            }
        }
    }

    protected static class TimerIDs
    {
        public const string ChargeUpComplete = "ChargeUpComplete";
    }
}
