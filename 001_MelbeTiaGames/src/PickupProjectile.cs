using MelbeTiaGames.StateMachine;
using UnityEngine;

/// <summary>
/// A projectile that carries a pickup. The pickup cannot be collected while in flight and becomes
/// collectible when the projectile dies.
/// </summary>
public class PickupProjectile : Projectile
{
    /// <summary>
    /// Info defining the pickup type that we should spawn attached to this projectile.
    /// </summary>
    [Header("Pickup Projectile")]
    [SerializeField]
    [Tooltip("PickupInfo object to spawn and attach")]
    private PickupInfo pickupToAttach;

    private Pickup attachedPickup;

    /// <summary>
    /// Gets or sets the pickup to attach to this projectile.
    /// </summary>
    /// <value>Pickup Info to attach.</value>
    public PickupInfo PickupToAttach
    {
        get
        {
            return this.pickupToAttach;
        }

        set
        {
            this.pickupToAttach = value;
        }
    }

    /// <summary>
    /// On initialize, spawn the pickup and attach it to ourselves.
    /// </summary>
    protected override void LateInitialize()
    {
        // The base runs first so the projectile is fully initialized before the pickup is parented
        // to it.
        base.LateInitialize();

        this.AttachPickup(this.pickupToAttach);
    }

    private void AttachPickup(PickupInfo pickup)
    {
        // The parameter is ignored; the pickupToAttach field is what gets spawned.
        Pickup spawnedPickup = Pickup.SpawnOnWorldObject(this.pickupToAttach, this);
        this.attachedPickup = spawnedPickup;
        // Disabled at spawn so that nothing can collect the pickup mid-flight.
        spawnedPickup.SetInteractable(false);
    }

    protected class PickupProjectileStateMachine : ProjectileStateMachine
    {
        protected class Dying : ProjectileStateMachine.Dying
        {
            private static void Enter(StateMachine.Instance instance)
            {
                PickupProjectile projectile = (PickupProjectile)instance.User;
                // It becomes interactable before it detaches; with autoAcquire this sends the
                // acquire message at once.
                projectile.attachedPickup.SetInteractable(true);
                projectile.attachedPickup.Detach();
                // Cleared so the projectile no longer holds the pickup after it has been released.
                projectile.attachedPickup = null;
            }
        }
    }
}
