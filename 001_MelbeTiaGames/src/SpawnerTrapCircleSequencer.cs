/*
 * Spawns copies of a SpawnerTrap along an arc around the root, either all at once or spread over a
 * duration, then destroys itself. LateInitialize turns the arc, spawn count and start/end flags
 * into a fixed angle gap and an angular speed, and may place the first trap at the start angle.
 * Each FixedUpdate advances the swept angle and places a trap each time another gap is passed,
 * rotated from InitialDirection and set spawnRadius from the root. Every trap gets this object's
 * DamageOwner and AutoTrigger, and the object destroys itself on the step its spawn count is
 * reached.
 */
using MelbeTiaGames.Tools;
using UnityEngine;

public class SpawnerTrapCircleSequencer : WorldObject, IDamageOwnerCarrier
{
    [Header("Spawner Trap Circle Sequencer")]
    [NotNull]
    [SerializeField]
    [Tooltip("The SpawnerTrap to clone and trigger.")]
    private SpawnerTrap spawnerTrap;

    [SerializeField]
    [Tooltip("The radius in which the spawns should occur.")]
    private float spawnRadius;

    [SerializeField]
    [Tooltip("The initial direction in which the spawns should occur.")]
    private Vector2 initialDirection;

    [SerializeField]
    [Tooltip("The degrees in which the spawns should occur.")]
    private float travelDegrees;

    [SerializeField]
    [Tooltip("The travel direction in which the spawns should occur.")]
    private TravelDirection travelDirection;

    [SerializeField]
    [Tooltip("The number of spawns that should occur, evenly distributed along the spawn arc.")]
    private int numSpawns;

    [SerializeField]
    [Tooltip("The duration of time that the spawning should be spread over (zero for instant).")]
    private float spawnDuration;

    [SerializeField]
    [Tooltip("Flag that determines if the first spawn should be at the start position or the next position.")]
    private bool isFirstSpawnAtStart;

    [SerializeField]
    [Tooltip("Flag that determines if the last spawn should be at the end position or the next-to-last end position. Useful for 360s.")]
    private bool isLastSpawnAtEnd;

    [SerializeField]
    [Tooltip("The HitMask that will block/stop the spawn line.")]
    private HitMask blockHitMask;

    /// <summary>
    /// Sweep angle in degrees covered so far; each FixedUpdate advances it by angularVelocity times
    /// the fixed step.
    /// </summary>
    private float currentDegrees;
    /// <summary>
    /// Degrees per second, set once in LateInitialize.
    /// </summary>
    private float angularVelocity;
    /// <summary>
    /// Angle between consecutive spawns, fixed in LateInitialize.
    /// </summary>
    private float degreesBetweenSpawns;
    private int numSpawnsPerformed;
    /// <summary>
    /// Angle of the last spawn placed; the next spawn always lands exactly one gap past it.
    /// </summary>
    private float previousSpawnDegrees;


    /// <summary>
    /// The setter normalizes the value and replaces a zero vector with Vector2.down, so each spawn
    /// offset has length spawnRadius.
    /// </summary>
    public Vector2 InitialDirection
    {
        get { return this.initialDirection; }
        set
        {
            if (value == Vector2.zero)
            {
                value = Vector2.down;
            }

            this.initialDirection = value.normalized;
        }
    }

    public float SpawnRadius
    {
        get { return this.spawnRadius; }
        set
        {
            this.spawnRadius = value;
        }
    }

    /// <summary>
    /// LateInitialize computes the spacing from NumSpawns only once, but the stop check reads it
    /// every step, so changing it later changes when the sweep ends without re-spacing the spawns.
    /// </summary>
    public int NumSpawns
    {
        get { return this.numSpawns; }
        set { this.numSpawns = value; }
    }

    /// <summary>
    /// Copied to every trap this sequencer spawns.
    /// </summary>
    public DamageOwner DamageOwner
    {
        get;
        set;
    }

    protected override void LateInitialize()
    {
        base.LateInitialize();

        // Force re-normalization if it hasn't been done yet.
        this.InitialDirection = this.InitialDirection;

        // Compute numerators and denominators
        int spawnNumerator;
        // With a spawn at the start, N spawns span N - 1 gaps; without it, the first spawn is one
        // gap in, so N spawns span N gaps. For 90 degrees and 3 spawns that gives 0, 45 and 90, or
        // 30, 60 and 90.
        if (isFirstSpawnAtStart)
        {
            spawnNumerator = NumSpawns - 1;
        }
        else
        {
            spawnNumerator = NumSpawns;
        }

        var travelNumerator = travelDegrees;

        // Compute initial position and direction
        currentDegrees = 0.0f;
        previousSpawnDegrees = 0.0f;
        // With one spawn at the start and isLastSpawnAtEnd set, the divisor is zero; float
        // division then gives infinity, or NaN for a zero arc, instead of throwing, so no arc
        // spawn qualifies and only the count check ends the sweep.
        degreesBetweenSpawns = travelNumerator / spawnNumerator;

        // This counts the end as one more gap and then pulls the end in by that gap. For example,
        // 360 over 5 gives 72 degrees and the end drops to 288, so a full circle doesn't put
        // its last spawn on top of the first.
        if (!isLastSpawnAtEnd)
        {
            // Use the next-to-last position as the end, so subtract degreesBetweenSpawns
            degreesBetweenSpawns = travelNumerator / (spawnNumerator + 1);
            travelNumerator -= degreesBetweenSpawns;
        }

        if (isFirstSpawnAtStart)
        {
            // previousSpawnDegrees is still zero here, so the first trap lands along
            // InitialDirection, spawnRadius from the root.
            var firstSpawnDirection = Vector2Extensions.RotateClockwiseByRadians(InitialDirection, (previousSpawnDegrees * Mathf.Deg2Rad));
            TopDown2DVector firstSpawnPosition = Root.TopDownPosition + (new TopDown2DVector(firstSpawnDirection) * spawnRadius);
            SpawnAt(firstSpawnPosition);
        }

        // Compute angular velocity
        if (spawnDuration > 0.0f)
        {
            // Spreads the remaining arc over spawnDuration; for example, 288 degrees over 2
            // seconds is 144 degrees per second.
            this.angularVelocity = travelNumerator / spawnDuration;
        }
        else
        {
            // A zero or negative duration sizes the speed so that the first FixedUpdate sweeps the
            // whole arc at once.
            this.angularVelocity = (travelNumerator + float.Epsilon) / Time.fixedDeltaTime;
        }
    }

    private void FixedUpdate()
    {
        bool isDone = false;

        // Compute travel information
        float deltaAngle = angularVelocity * Time.fixedDeltaTime;
        float newDegrees = this.currentDegrees + deltaAngle;

        float deltaSpawnDegrees = newDegrees - previousSpawnDegrees;
        // One step can place several traps. For 180 degrees, 3 spawns, a start spawn and a 1
        // second duration, the gap is 90 and each 0.02 s step adds 3.6 degrees. Traps appear at 90
        // and 180 around the 25th and 50th steps, and the count check destroys the object on that
        // same step.
        while (deltaSpawnDegrees >= degreesBetweenSpawns || numSpawnsPerformed >= this.NumSpawns)
        {
            // The object is destroyed once the count is full, even when the sweep has no arc
            // left to cover (a single spawn at the start).
            if (numSpawnsPerformed >= this.NumSpawns)
            {
                isDone = true;
                break;
            }

            // Each spawn is placed exactly one gap past the previous one rather than at the
            // current angle, so a large step still spaces the traps evenly.
            float nextSpawnDegrees = previousSpawnDegrees + degreesBetweenSpawns;

            Vector2 nextSpawnDirection = Vector2Extensions.RotateClockwiseByRadians(InitialDirection, (nextSpawnDegrees * Mathf.Deg2Rad));
            TopDown2DVector nextSpawnVector = Root.TopDownPosition + (new TopDown2DVector(nextSpawnDirection) * spawnRadius);
            SpawnAt(nextSpawnVector);

            previousSpawnDegrees = nextSpawnDegrees;
            deltaSpawnDegrees = newDegrees - previousSpawnDegrees;
        }

        currentDegrees = newDegrees;

        if (isDone)
        {
            GameObject.Destroy(this.gameObject);
        }
    }

    /// <summary>
    /// Clones the configured trap, moves it to the given point, passes on DamageOwner and sets
    /// AutoTrigger, then counts it toward NumSpawns.
    /// </summary>
    private void SpawnAt(TopDown2DVector spawnPosition)
    {
        SpawnerTrap newSpawner = Instantiate(this.spawnerTrap.gameObject).GetExpectedComponent<SpawnerTrap>();
        newSpawner.SnapTo2D(spawnPosition);
        newSpawner.DamageOwner = this.DamageOwner;
        newSpawner.AutoTrigger = true;

        ++numSpawnsPerformed;
    }

    private enum TravelDirection
    {
        OneWay,
        BothWays,
    }

    private enum BlockingCastMethod
    {
        FromCenter,
        AlongCircumference,
        OverlapAtSpawn,
    }
}
