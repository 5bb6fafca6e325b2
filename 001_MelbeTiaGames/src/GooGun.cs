/*
 * Fires goo projectiles whose strength depends on how long the gun was charged. Entering the
 * warm-up state starts a ChargeUpComplete timer of fullChargeTime, and when that timer completes,
 * optional full-charge FX is attached at the warm-up stage's FX node. At fire time,
 * SpawnProjectile reads how much of that timer is left to derive the projectile's Strength, so it
 * relies on the timer having been started during warm-up.
 */
using DG.Tweening;
using MelbeTiaGames.StateMachine;
using UnityEngine;

public class GooGun : Gun
{
    private const float MinStrength = 0.25f;
    private const float MaxImperfectStrength = 0.8f;

    [Header("GooGun")]
    [SerializeField]
    [Tooltip("The amount of time it takes to fully charge-up the GooGun.")]
    private float fullChargeTime;

    [SerializeField]
    [Tooltip("Extra FX to spawn when the GooGun's charge-up maxes out.")]
    private FX fullChargeFXPrefab;

    /// <summary>
    /// Fixed at full regardless of the timer; the charge actually applied to a shot is computed
    /// separately in SpawnProjectile.
    /// </summary>
    public override float CurrentChargePercentage => 1.0f;

    protected override Projectile SpawnProjectile()
    {
        var proj = (GooProjectile)base.SpawnProjectile();
        float remainingChargeUpTime = this.Timers.GetTimeRemaining(TimerIDs.ChargeUpComplete);
        // Fraction of the charge time already elapsed, e.g. fullChargeTime 2 with 0.5 left gives 1
        // - 0.25 = 0.75.
        float scaledGoodChargeTime = 1.0f - (remainingChargeUpTime / this.fullChargeTime);
        float strength = 0.0f;
        // Only a completed charge reaches 1.0; anything short is capped at MaxImperfectStrength,
        // e.g. 0.75 above lerps to 0.25 + 0.55 × 0.75 = 0.6625.
        if (scaledGoodChargeTime >= 1.0f)
        {
            strength = 1.0f;
        }
        else
        {
            // Lerp from min/maxes.
            strength = Mathf.Lerp(GooGun.MinStrength, GooGun.MaxImperfectStrength, scaledGoodChargeTime);
        }

        proj.Strength = strength;

        return proj;
    }

    protected class GooGunStateMachine : Gun.GunStateMachine
    {
        protected class Equipped : Gun.GunStateMachine.Equipped
        {
            protected class WarmingUp : Item.ItemStateMachine.Equipped.WarmingUp
            {
                private static void Enter(StateMachine.Instance instance)
                {
                    var gun = (GooGun)instance.User;
                    gun.Timers.StartTimer(TimerIDs.ChargeUpComplete, gun.fullChargeTime);
                }

                private static void Handle(StateMachine.Instance instance, CommonMessages.TimerCompleted msg)
                {
                    // Other timer IDs are forwarded to the next handler so the base warm-up
                    // handling still receives them.
                    if (msg.TimerId == TimerIDs.ChargeUpComplete)
                    {
                        var gun = (GooGun)instance.User;
                        var useConfig = gun.CurrentUseConfig;

                        if (gun.fullChargeFXPrefab != null)
                        {
                            var stageFXNode = gun.Root.FindNodeByID(useConfig.WarmUpStageConfig.ItemConfig.StageFXNode);
                            gun.SpawnFX(gun.fullChargeFXPrefab, stageFXNode.transform, attachToParent: true);
                        }
                    }
                    else
                    {
                        StateMachine.StateNextHandler(instance, ref msg);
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
