using MelbeTiaGames.StateMachine;
using UnityEngine;

/// <summary>
/// Projectile for the Plasma Gun .Just extends the base Projectile class with some additional options.
/// </summary>
public class PlasmaGunProjectile : Projectile
{
    #region Public Properties

    // If 1, goop will use all its AOEs, and if < 1 it will only spawn "runts" of all the AOEs
    public float Strength
    {
        get
        {
            return strength;
        }
        set
        {
            // Clamped to 0..1.
            strength = Mathf.Clamp01(value);
        }
    }

    // The charge level of the shot: 1 = low, 2 = med, 3 = high
    public int ChargeLevel { get; set; }

    #endregion Public Properties

    #region enums

    /// <summary>
    /// In-order with the enum AnimBank
    /// </summary>
    protected enum AnimID { IdleMedLoop, IdleHighLoop }

    #endregion enums

    #region Variables

    private float strength; // Also acts as a scale value

    #endregion Variables

    #region FSM

    protected class PlasmaGunProjectileStateMachine : Projectile.ProjectileStateMachine
    {
        protected class Active : Projectile.ProjectileStateMachine.Active
        {
            /// <summary>
            /// The new keyword hides the parent's Idle, so for levels other than 2 and 3 no idle
            /// animation is played.
            /// </summary>
            protected new class Idle : Projectile.ProjectileStateMachine.Active.Idle
            {
                // Override the Enter() method to be able to play a different AnimID based on
                // whether charge level is med or high
                static void Enter(Instance instance)
                {
                    PlasmaGunProjectile plasmaGunProjectile = (PlasmaGunProjectile)instance.User;

                    if (plasmaGunProjectile.ChargeLevel == 2)
                    {
                        plasmaGunProjectile.PlayAnim(AnimID.IdleMedLoop);
                    }
                    else if (plasmaGunProjectile.ChargeLevel == 3)
                    {
                        plasmaGunProjectile.PlayAnim(AnimID.IdleHighLoop);
                    }
                }
            }
        }
    }

    #endregion FSM

    #region Callbacks

    #endregion Callbacks

    #region Protected / Private methods
    protected override void DoHit(Projectile.Messages.Hit hitMsg)
    {
        base.DoHit(hitMsg);

        bool isHealthUser = false;

        if (hitMsg.EventArgs.HitGameObject != null)
        {
            isHealthUser = hitMsg.EventArgs.HitGameObject.GetComponent<HealthUser>() != null;
        }

        // The bolt passes through objects with a HealthUser and stops on other colliders.
        this.ProjectileController2D.FlagForPassThrough = isHealthUser;
    }

    protected override FX SpawnChainedFX(FX chainedFX, Node spawnNode = null, FX.ChainedFX.AttachMode attachMode = ChainedFX.AttachMode.Detached, float faceHeading = -90)
    {
        // The faceHeading argument is ignored and -90 is always passed on.
        FX fxInstance = base.SpawnChainedFX(chainedFX, spawnNode, attachMode, faceHeading: -90);

        return fxInstance;
    }
    #endregion Protected / Private methods
}
