/*
 * Decides when a fight is won. Success needs every listed enemy to be dead and every listed
 * spawner to be depleted, and the encounter never fails. Enemies come from three sources: the
 * serialized list, the characters spawned by the listed markers (added in Initialize), and child
 * Fighters gathered by CacheChildrenEnemies. CacheChildrenEnemies also gathers child spawners and
 * markers. On success it can unlock one chest.
 */
using System.Collections.Generic;
using UnityEngine;
using MelbeTiaGames.Tools;
using BitStrap;

public class KillEncounter : Encounter
{
	[Header("Kill Encounter")]
    [Tooltip("List of Markers for enemies, where the spawned enemy is part of the Kill Encounter.")]
    [SerializeField]
    private List<EnemySpawnMarker> enemySpawnMarkers = new List<EnemySpawnMarker>();

    [Tooltip("List of WorldObjects that must be killed to complete the encounter")]
    [SerializeField]
    private List<WorldObject> enemies = new List<WorldObject>();

    [Tooltip("List of Enemy Spawners that must be depleted to complete the encounter")]
    [SerializeField]
    private List<EnemySpawner> enemySpawners = new List<EnemySpawner>();

    [Tooltip("Open chest on complete. This is a workaround for chests that aren't fully baked for locking/unlocking.")]
    [SerializeField]
    private bool openChestOnComplete = false;

    [Tooltip("Chest to Open")]
    [ConditionalShow("openChestOnComplete", true, true)]
    [SerializeField]
    private TreasureChest chestToOpen = null;

    protected override void Initialize()
    {
        base.Initialize();
        // A null or empty marker list leaves enemies exactly as serialized.
        if (this.enemySpawnMarkers == null || this.enemySpawnMarkers.Count == 0)
        {
            return;
        }

        foreach (var marker in this.enemySpawnMarkers)
        {
            if (marker != null)
            {
                // Adds SpawnedCharacter as it stands when Initialize runs. If it is null,
                // AreAllEnemiesDead treats that entry as dead.
                this.enemies.Add(marker.SpawnedCharacter);
            }
        }
    }

    protected override void Reset()
    {
        base.Reset();

        this.CacheChildrenEnemies();
        // Turns the win fanfare back on at every reset.
        this.playWinFanafareSFX = true;
    }

    protected override bool CheckForSuccess()
    {
        return this.AreAllEnemiesDead() && this.AreAllSpawnersDepleted();
    }

    protected override bool CheckForFailure()
    {
        return false;
    }

    protected override void OnSuccessEnter()
    {
        base.OnSuccessEnter();

        if (this.openChestOnComplete)
        {
            // With the option on but no chest assigned, success does nothing extra.
            if (this.chestToOpen == null)
            {
                return;
            }

            this.chestToOpen.Unlock();
        }
    }

    private bool AreAllEnemiesDead()
    {
        // A null or empty list never blocks success.
        if (this.enemies == null || this.enemies.Count == 0)
        {
            return true;
        }

        foreach (var enemy in this.enemies)
        {
            if (enemy == null)
            {
                // Null enemies are treated as dead
                continue;
            }

            var enemyHealth = enemy.GetComponent<HealthUser>();
            // An enemy that is inactive or disabled counts as alive, and so does one whose Health
            // is not dead. An active enemy with no HealthUser counts as dead.
            if (!enemy.isActiveAndEnabled || (enemyHealth != null && !enemyHealth.Health.IsDead))
            {
                    return false;
            }
        }

        return true;
    }

    private bool AreAllSpawnersDepleted()
    {
        if (this.enemySpawners == null || this.enemySpawners.Count == 0)
        {
            return true;
        }

        // Null spawners are skipped, so removed spawners never block success.
        foreach (var spawner in this.enemySpawners)
        {
            if (spawner == null)
            {
                continue;
            }

            if (!spawner.IsDepleted)
            {
                return false;
            }
        }

        return true;
    }

    [Button]
    private void CacheChildrenEnemies()
    {
        // Null Invalids

        this.enemySpawners.RemoveNullEntries();

        // Each pooled list is handed back with ListPool.Free once it has been merged. The Contains
        // checks keep entries unique, so pressing the button again adds no duplicates.
        List<EnemySpawner> cachedSpawners = this.GetComponentsInChildrenPooled<EnemySpawner>(false);
        foreach (var spawner in cachedSpawners)
        {
            if (!this.enemySpawners.Contains(spawner))
            {
                this.enemySpawners.Add(spawner);
            }
        }

        ListPool.Free<EnemySpawner>(cachedSpawners);

        this.enemySpawnMarkers.RemoveNullEntries();
        List<EnemySpawnMarker> cachedMarkers = this.GetComponentsInChildrenPooled<EnemySpawnMarker>(false);
        foreach (var marker in cachedMarkers)
        {
            if (!this.enemySpawnMarkers.Contains(marker))
            {
                this.enemySpawnMarkers.Add(marker);
            }
        }

        ListPool.Free<EnemySpawnMarker>(cachedMarkers);

        // Stale null references are dropped before the merge, so the membership checks only see
        // live entries.
        this.enemies.RemoveNullEntries();
        List<Fighter> attachedFighters = this.GetComponentsInChildrenPooled<Fighter>(false);
        foreach (Fighter f in attachedFighters)
        {
            bool spawnedIn = false;
            // Checks whether this Fighter is some marker's SpawnedCharacter.
            foreach (var marker in this.enemySpawnMarkers)
            {
                if (marker.SpawnedCharacter == f)
                {
                    spawnedIn = true;
                    break;
                }
            }

            // A Fighter spawned through a marker is removed, because Initialize adds it from the
            // marker at runtime. Every other child Fighter is added once.
            if (spawnedIn && this.enemies.Contains(f))
            {
                this.enemies.Remove(f);
            }

            if (!spawnedIn && !this.enemies.Contains(f))
            {
                this.enemies.Add(f);
            }
        }

        ListPool.Free<Fighter>(attachedFighters);
    }
}
