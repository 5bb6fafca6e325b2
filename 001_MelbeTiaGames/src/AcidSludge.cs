using UnityEngine;
using MelbeTiaGames.Tools;

/// <summary>
/// Enemy that leaves behind acid tiles as it moves.
/// </summary>
public class AcidSludge : Sludge
{
    /// <summary>
    /// Reference to the prefab to spawn for the acid tile.
    /// </summary>
    [Header("Acid Sludge")]
    [SerializeField]
    [Tooltip("Reference to the prefab to spawn for the acid tile.")]
    private FX acidTilePrefab;

    

    /// <summary>
    /// Reference to the SoundEffect to play when spawning the acid tile (b/c the prefab is shared with AcidWorm).
    /// </summary>
    [SerializeField]
    [Tooltip("Reference to the SoundEffect to play when spawning the acid tile (b/c the prefab is shared with AcidWorm).")]
    private SoundEffect acidSpawnSFX = null;

    /// <summary>
    /// How far apart to spawn the acid tiles.
    /// </summary>
    [SerializeField]
    [Tooltip("How far apart to spawn the acid tiles.")]
    private float acidTileSpacing = Consts.TileSize.x;

    private FX previousAcidTile;

    protected override void Initialize()
    {
        base.Initialize();
    }

    private void SpawnAcidTileIfNeeded()
    {
        bool spawnTile = false;
        // A tile is placed when there is no previous tile, when that tile has expired, or when the
        // sludge has moved at least acidTileSpacing away from it.
        if (previousAcidTile == null)
        {
            spawnTile = true;
        }
        else if (!this.previousAcidTile.IsAlive)
        {
            spawnTile = true;
        }
        else if ((this.previousAcidTile.Root.TopDownPosition - this.Root.TopDownPosition).GameSpaceVector.sqrMagnitude >= MathfUtilities.Sqr(this.acidTileSpacing))
        {
            spawnTile = true;
        }

        if (spawnTile)
        {
            // The spawned tile becomes the reference point for spacing the next one.
            this.previousAcidTile = WorldObject.Spawn2D<FX>(this.acidTilePrefab, this.Root.TopDownPosition, -90f);
            if (this.acidSpawnSFX != null)
            {
                Singleton<SoundManager>.Instance.PlaySoundOn(this.acidSpawnSFX, this.previousAcidTile, NodeID.Root);
            }
        }
    }

    protected class AcidSludgeStateMachine : SludgeStateMachine
    {
        protected class Moving : FighterStateMachine.Moving
        {
            private static void Handle(MelbeTiaGames.StateMachine.StateMachine.Instance instance, CommonMessages.Update msg)
            {
                // The base movement runs first, so the spacing check uses this frame's new
                // position.
                MelbeTiaGames.StateMachine.StateMachine.StateNextHandler(instance, ref msg); // Continue standard handling

                AcidSludge enemy = (AcidSludge)instance.User;
                enemy.SpawnAcidTileIfNeeded();
            }
        }
    }
}
