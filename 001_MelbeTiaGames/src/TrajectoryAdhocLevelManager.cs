/*
 * Ad hoc test scene for launch trajectories. Digit keys pick a shot test. Space spawns the shot
 * prefab at that test's origin node and solves a Trajectory to the destination under the shot's
 * gravity scale, using the inspector-selected mode. A valid result launches the shot along the
 * high arc; an invalid one leaves it spawned but still.
 */
using MelbeTiaGames.Tools;
using UnityEngine;

public class TrajectoryAdhocLevelManager : AdhocLevelManager
{
    [Header("Trajectory Adhoc Level Manager")]
    [SerializeField]
    [Tooltip("")]
    private WorldObject shotPrefab;

    [SerializeField]
    [Tooltip("")]
    private TrajectoryMode shotMode;

    [ConditionalShow("shotMode", true, (int)TrajectoryMode.FixedSpeed)]
    [SerializeField]
    [Tooltip("")]
    private int shotSpeed;

    [ConditionalShow("shotMode", true, (int)TrajectoryMode.FixedAngle)]
    [SerializeField]
    [Tooltip("")]
    private int shotAngle;

    [ConditionalShow("shotMode", true, (int)TrajectoryMode.FixedHeight)]
    [SerializeField]
    [Tooltip("")]
    private int shotHeight;

    [SerializeField]
    [Tooltip("")]
    private ShotTest[] shotTests;

    private int currentShotTestIndex = 0;

    protected override void Update()
    {
        base.Update();

        if (Player.FromIndex(0) == null || Player.FromIndex(0).PlayerObject == null)
        {
            return;
        }

        if (Input.GetKeyDown(KeyCode.Space))
        {
            ShotTest shotTest = this.shotTests[this.currentShotTestIndex];
            BipedController2D shot = WorldObject.Spawn2D<WorldObject>(
                this.shotPrefab,
                shotTest.Origin.TopDownPosition,
                -90f).GetComponent<BipedController2D>();

            // Zeroed right after spawning so the shot stays put until launch values are set; it
            // remains zero if the trajectory proves invalid.
            shot.DesiredBiped2d.MoveScale = 0f;

            Trajectory trajectory = new Trajectory(
                shotTest.Origin.TopDownPosition,
                shotTest.Destination.TopDownPosition,
                shot.GravityScale);

            switch (this.shotMode)
            {
                case TrajectoryMode.FixedSpeed:
                    trajectory.CalculateTrajectoryForSpeed(this.shotSpeed);
                    break;

                case TrajectoryMode.FixedAngle:
                    trajectory.CalculateTrajectoryForAngle(this.shotAngle);
                    break;

                case TrajectoryMode.FixedHeight:
                    trajectory.CalculateTrajectoryForHeight(this.shotHeight);
                    break;

                default:
                    return;
            }

            if (!trajectory.IsValid)
            {
                return;
            }

            // Only the high arc is used: x becomes the horizontal move speed and y the vertical
            // speed.
            float verticalVelocity = trajectory.HighArc.LaunchVelocity.y;
            float horizontalVelocity = trajectory.HighArc.LaunchVelocity.x;
            shot.SetVerticalSpeed(verticalVelocity);
            shot.ConfigBiped2d.MoveSpeed = horizontalVelocity;
            shot.DesiredBiped2d.MoveScale = 1f;
            shot.DesiredBiped2d.MoveDirection = ((Vector2)trajectory.Direction).normalized;
        }

        // Runs after the Space handling, so a digit pressed in the same frame affects the next
        // shot, not this one.
        for (int i = (int)KeyCode.Alpha1; i <= (int)KeyCode.Alpha9; i++)
        {
            if (Input.GetKeyDown((KeyCode)i))
            {
                // Alpha1 maps to index 0 and Alpha9 to 8, so pressing 3 gives 2. The chosen index
                // must exist in shotTests before Space is next pressed.
                this.currentShotTestIndex = i - (int)KeyCode.Alpha1;
            }
        }
    }

    [System.Serializable]
    private struct ShotTest
    {
        public Node Origin;
        public Node Destination;
    }

    private enum TrajectoryMode
    {
        FixedSpeed,
        FixedAngle,
        FixedHeight
    }
}
