using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using MelbeTiaGames.Tools;

/// <summary>
/// Special room which is used as the final room in the Cave Tutorial Area.
///
/// It supports dropping rocks behind the Player and triggering the death
/// animation with that Player's object.
/// </summary>
public sealed class TutorialCaveRoom : Room
{
    [Header("Tutorial Cave Room")]
    [SerializeField]
    [Tooltip("Reference to the rocks to drop on a timer.")]
    private List<SpawnerTrap> fallingRocks;

    [SerializeField]
    [Tooltip("Time between each rock drop.")]
    private FloatBounds timeBetweenRocks;

    [SerializeField]
    [Tooltip("Reference to the FallingRock prefab to spawn on the Player to kill them.")]
    private SpawnerTrap fallingRockTrapPrefab;

    [SerializeField]
    [Tooltip("")]
    private SoundEffect quakeSFX;

    private bool hasRoomBeenEntered = false;
    private float lastRockFall;
    private float timeUntilNextRock;
    private Projectile fallingRockToKeepOnPlayer;

    /// <summary>
    /// Raises the final room entered event.
    /// </summary>
    public void OnFinalRoomEntered()
    {
        Singleton<SoundManager>.Instance.PlaySound2D(this.quakeSFX);
        // The one-second offset plus the initial zero delay means the first rock drops just over a
        // second after entry.
        this.lastRockFall = Time.time + 1f;
        this.hasRoomBeenEntered = true;
    }

    /// <summary>
    /// Raises the final room kill tigger entered event.
    /// This means that the Player has entered the last trigger box for the Tutorial Cave Room.
    /// This function will spawn and trigger a falling rock prefab at the Player's location to
    /// kill the Player.
    /// </summary>
    public void OnFinalRoomKillTriggerEntered()
    {
        WorldObject playerObject = Player.FromIndex(0).PlayerObject.GetComponent<WorldObject>();
        SpawnerTrap killRockSpawner = WorldObject.Spawn2D<SpawnerTrap>(
            this.fallingRockTrapPrefab,
            playerObject.Root.TopDownPosition,
            (-90f));
        // Parented with its world position kept, so the spawner stays where it was spawned
        // relative to the player as the player moves.
        killRockSpawner.transform.SetParent(playerObject.transform, worldPositionStays: true);

        // Trigger the rock spawner
        killRockSpawner.AutoTrigger = true;      

        this.StartCoroutine(this.WaitAndFindPlayerKillRock());
    }

    private IEnumerator WaitAndFindPlayerKillRock()
    {
        // After 0.6 seconds, whichever active projectile is nearest the player is kept. This may
        // not be the rock spawned above.
        yield return new WaitForSeconds(0.6f);

        // Find the rock object that was just spawned at the player's location and store it
        WorldObject player = Player.FromIndex(0).PlayerObject.GetComponent<WorldObject>();
        Projectile[] allProjectiles = this.gameObject.scene.FindComponentsOfType<Projectile>(false);
        float minDistance = float.MaxValue;
        foreach (Projectile projectile in allProjectiles)
        {
            float distanceToPlayer = (player.Root.TopDownPosition.GameSpaceXY - projectile.Root.TopDownPosition.GameSpaceXY).magnitude;
            if (distanceToPlayer < minDistance)
            {
                minDistance = distanceToPlayer;
                this.fallingRockToKeepOnPlayer = projectile;
            }
        }
    }

    // Unity Lifecycle methods.
    private int lastIndex = -1;
    private void Update()
    {
        // Don't do anything before the Player enters the Tutorial Cave Room
        if (!this.hasRoomBeenEntered)
        {
            return;
        }

        if (Time.time > this.lastRockFall + this.timeUntilNextRock)
        {
            // Round robin the next rock index
            this.lastIndex = (this.lastIndex + 1) % this.fallingRocks.Count;

            this.fallingRocks[lastIndex].TriggerTrap(null);
            this.lastRockFall = Time.time;
            // A new random delay is drawn after every drop, so the spacing varies between rocks.
            this.timeUntilNextRock = this.timeBetweenRocks.GetRandomValueWithinBounds();
        }

        // Handling first rock that we spawned on the Player.
        // This can be null if the player died.
        if (this.fallingRockToKeepOnPlayer != null)
        {
            // We need to keep this rock on the Player's position and make it fall.
            TopDown2DVector playerPos = Player.FromIndex(0).PlayerObject.GetComponent<WorldObject>().Root.TopDownPosition;
            // The velocity is read before snapping and its vertical part is reapplied afterwards,
            // so the rock keeps falling at the same speed.
            Vector3 velocity = this.fallingRockToKeepOnPlayer.GetComponent<ProjectileController2D>().Velocity;
            TopDown2DVector rockPos = this.fallingRockToKeepOnPlayer.Root.TopDownPosition;

            // Snap the Player position to game space
            TopDown2DVector snapPos = playerPos;
            // Only the ground position follows the player. The rock's own height is kept so its
            // fall continues.
            snapPos.GameHeight = rockPos.GameHeight;
            this.fallingRockToKeepOnPlayer.GetComponent<ProjectileController2D>().SnapToPosition(snapPos);
            this.fallingRockToKeepOnPlayer.GetComponent<ProjectileController2D>().SetVerticalSpeed(velocity.z);
        }
    }
}
