using BitStrap;
using UnityEngine;

/// <summary>
/// A base class for spawners. Derived classes define the specific patterns of objects to spawn.
/// </summary>
public abstract class BaseSpawner : WorldObject, IDamageOwnerCarrier
{
    /// <summary>
    /// Message that a spawner has completed it's job.
    /// </summary>
    public static class Notify
    {
        /// <summary>
        /// Sent to notification listeners once a non-looping pattern has fired its last shot.
        /// </summary>
        public struct SpawnerFinished
        {
            public BaseSpawner Spawner { get; set; }
        }

        public struct InstanceSpawned
        {
            public WorldObject SpawnedInstance { get; set; }
        }
    }

    private DamageOwner damageOwner;

    public DamageOwner DamageOwner 
    {
        get 
        {
            if (this.damageOwner == null) {
                // Never returns null; an unset owner reads as DamageOwner.None.
                return global::DamageOwner.None;
            } else {
                return this.damageOwner;
            }
        }

        set { this.damageOwner = value; }
    }

    [Button]
    public abstract void StartSpawning();
}
