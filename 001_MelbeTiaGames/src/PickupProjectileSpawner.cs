using MelbeTiaGames.Tools;
using UnityEngine;

/// <summary>
/// Implementation of a ProjectileSpawner that uses PickupProjectiles, allowing
/// attached pickups (gears) to be added to the Spawner and then given to the
/// projectiles when they impact the world and were destroyed.
/// </summary>
public class PickupProjectileSpawner : ProjectileSpawner
{
    private PickupInfo[] pickupInfosToAttach;
    private int nextLootInfoIndex;

    public PickupInfo[] PickupInfosToAttach
    {
        get { return this.pickupInfosToAttach; }
        set { this.pickupInfosToAttach = value; }
    }

    protected override Projectile SpawnAndConfigureShotIndex(int index)
    {
        var spawnedProjectile = base.SpawnAndConfigureShotIndex(index);

        var spawnedPickupProjectile = spawnedProjectile.GetComponent<PickupProjectile>();

        if (spawnedPickupProjectile != null && this.PickupInfosToAttach != null 
            && this.PickupInfosToAttach.Length >= 1)
        {
            // Pickups are handed out in turn and wrap around, continuing across loops rather than
            // restarting.
            var pickupToAttach = this.PickupInfosToAttach.GetElementAtWrappedIndex(this.nextLootInfoIndex++);
            spawnedPickupProjectile.PickupToAttach = pickupToAttach;
        }

        return spawnedProjectile;
    }
}
