/*
 * Moves this object along spawnLine and drops copies of a SpawnerTrap at even spacing behind it,
 * then destroys itself. LateInitialize fixes the spacing and velocity from the line, the spawn
 * count and the duration, and can spawn at the start point. Each FixedUpdate raycasts ahead with
 * BlockHitMask, cuts the step short at the first hit, snaps the root to the new point, and places
 * a trap for every full spacing covered since the last one. Traps receive this object's
 * DamageOwner and AutoTrigger; a blocking hit or a full spawn count ends the sequence.
 */
using MelbeTiaGames.Tools;
using UnityEngine;

public class SpawnerTrapLineSequencer : WorldObject, IDamageOwnerCarrier
{
    [Header("Spawner Trap Line Sequencer")]
    [NotNull]
    [SerializeField]
    [Tooltip("The SpawnerTrap to spawn and trigger.")]
    private SpawnerTrap spawnerTrap;

    [SerializeField]
    [Tooltip("The line in which the spawns should occur.")]
    private Vector2 spawnLine;

    [SerializeField]
    [Tooltip("The number of spawns that should occur, evenly distributed along the spawn line.")]
    private int numSpawns;

    [SerializeField]
    [Tooltip("The duration of time that the spawning should be spread over (zero for instant).")]
    private float lineSpawnDuration;

    [SerializeField]
    [Tooltip("Flag that determines if the first spawn should be at the start position or the next position.")]
    private bool isFirstSpawnAtStart;

    [SerializeField]
    [Tooltip("The HitMask that will block/stop the spawn line.")]
    private HitMask blockHitMask;

    [SerializeField]
    [Tooltip("The SurfaceMask that will block/stop the spawn line (requires BlockHitMask to hit surfaces).")]
    private SurfaceMask blockSurfaceMask;

    /// <summary>
    /// Units per second in the direction of spawnLine, set once in LateInitialize.
    /// </summary>
    private Vector2 velocity;
    private float distanceBetweenSpawns;
    private int numSpawnsPerformed;
    /// <summary>
    /// Where the last trap was placed, or the root's starting point; spacing is measured from here.
    /// </summary>
    private TopDown2DVector previousSpawnPosition;
    /// <summary>
    /// Raycast buffer reused every step; at most four hits are reported.
    /// </summary>
    private RaycastHit2D[] raycastHits = new RaycastHit2D[4];

    /// <summary>
    /// LateInitialize reads it for the spacing and the velocity, so it must be set before that runs
    /// to take effect; FixedUpdate uses only the velocity.
    /// </summary>
    public Vector2 SpawnLine
    {
        get { return this.spawnLine; }
        set { this.spawnLine = value; }
    }

    public HitMask BlockHitMask
    {
        get { return this.blockHitMask; }
    }

    /// <summary>
    /// This mask only filters hits from BlockHitMask; without that mask it has no effect.
    /// </summary>
    public SurfaceMask BlockSurfaceMask
    {
        get { return this.blockSurfaceMask; }
    }

    public DamageOwner DamageOwner
    {
        get;
        set;
    }

    protected override void LateInitialize()
    {
        base.LateInitialize();

        // With a start spawn, N spawns span N - 1 gaps. A 10-unit line with 5 spawns gives spacing
        // 2.5 from the start point, or spacing 2 when the first spawn is one gap in.
        int spawnStepCount = isFirstSpawnAtStart ? (numSpawns - 1) : numSpawns;

        this.distanceBetweenSpawns = this.SpawnLine.magnitude / spawnStepCount;
        this.previousSpawnPosition = this.Root.TopDownPosition;

        if (this.isFirstSpawnAtStart)
        {
            this.SpawnAt(previousSpawnPosition);
        }

        // If there's a line spawn duration, compute the velocity by using that.
        // Otherwise, travel the whole line in a single fixed step.
        if (this.lineSpawnDuration > 0.0f)
        {
            // For example, a 10-unit line over 1 second moves 10 units per second, which is 0.2
            // units per 0.02 s fixed step.
            this.velocity = this.SpawnLine / this.lineSpawnDuration;
        }
        else
        {
            // The step is lengthened by 0.00001 units past the line's end, so the single step also
            // covers the final spawn point.
            this.velocity = (this.SpawnLine + this.SpawnLine.normalized * 0.00001f) / Time.fixedDeltaTime;
        }
    }

    private void FixedUpdate()
    {
        bool isDone = false;

        // Travel-by-blockcast. Find nearest obstacle for block, and settle for that if it exists
        TopDown2DVector fromPosition = this.Root.TopDownPosition;
        Vector2 fromPos = fromPosition.GameSpaceXY;
        Vector2 travelDir = this.velocity.normalized;
        Vector2 travelVector = this.velocity * Time.fixedDeltaTime;
        // A null BlockHitMask skips the raycast, so only the spawn count ends the sequence.
        if (this.BlockHitMask != null)
        {
            int numHits = RBPhysics2D.RayCastNonAlloc(fromPos, travelDir, this.raycastHits, travelVector.magnitude, this.BlockHitMask.Mask);
            if (this.BlockSurfaceMask != null)
            {
                numHits = this.BlockSurfaceMask.FilterRaycastHitsBySurfaceMask(this.raycastHits, numHits);
            }

            if (numHits > 0)
            {
                // Raycast fractions are the fraction of the travelled distance at which the hit occurred.
                float travelFractionWithHit = this.raycastHits[0].fraction;
                // For example, a hit at fraction 0.5 of a 0.2-unit step moves the root only 0.1
                // units.
                travelVector = travelVector * travelFractionWithHit;

                // Travel is end of frame, but not because of numSpawns.
                isDone = true;
            }
        }

        // Move the root to the proper position (endPos of the blockcast with BlockHitMask).
        Vector2 endPos = fromPos + travelVector;
        TopDown2DVector td2Pos = new TopDown2DVector(endPos);
        // Keeps the height from the start of the step, so only the ground-plane position changes.
        td2Pos.GameHeight = fromPosition.GameHeight;
        this.SnapTo2D(td2Pos);

        // Compute spawns based on distance travelled
        TopDown2DVector travelDistance = td2Pos - this.previousSpawnPosition;
        // A trap is placed only for each full spacing covered since the last one, so the root
        // keeps moving after its final spawn. With 5 spawns 2 units apart on a 10-unit line, it
        // spawns at 10 and is destroyed on reaching about 12, unless a hit stops it first.
        while (travelDistance.GameSpaceXY.sqrMagnitude >= MathfUtilities.Sqr(distanceBetweenSpawns))
        {
            if (numSpawnsPerformed >= this.numSpawns)
            {
                isDone = true;
                break;
            }

            // Spawns step along travelDir from the previous spawn, not from the root's current
            // point, which keeps the spacing even however far one step moves.
            TopDown2DVector spawnPosition = previousSpawnPosition + new TopDown2DVector(travelDir) * this.distanceBetweenSpawns;
            this.SpawnAt(spawnPosition);

            this.previousSpawnPosition = spawnPosition;
            travelDistance = td2Pos - this.previousSpawnPosition;
        }

        // A blocking hit ends the sequence after this step's spawns are placed, even if fewer than
        // numSpawns were made.
        if (isDone)
        {
            GameObject.Destroy(this.gameObject);
        }
    }

    /// <summary>
    /// Clones the configured trap, snaps it to the point, passes on DamageOwner and AutoTrigger,
    /// and counts it toward numSpawns.
    /// </summary>
    private void SpawnAt(TopDown2DVector spawnPosition)
    {
        SpawnerTrap newSpawner = Instantiate(this.spawnerTrap.gameObject).GetExpectedComponent<SpawnerTrap>();
        newSpawner.SnapTo2D(spawnPosition);
        newSpawner.DamageOwner = this.DamageOwner;
        newSpawner.AutoTrigger = true;

        ++numSpawnsPerformed;
    }
}
