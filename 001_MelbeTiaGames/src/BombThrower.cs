/*
 * Gives a Fighter a bomb throw driven by two state machine messages. SpawnBomb creates a Mine held
 * at a hand node chosen by facing. LaunchBomb solves a trajectory to a marker object and flings
 * the bomb along it. The marker is a child object with a Node, created in Initialize and
 * repositioned before each spawn and each launch: toward the AI target with some lead, or four
 * tiles along the facing direction. The currentHeldBomb field links the two messages, so spawning
 * is skipped while a bomb is held and launching does nothing until one is.
 */
using PathCreation;
using MelbeTiaGames.StateMachine;
using MelbeTiaGames.Tools;
using UnityEngine;

public partial class BombThrower : Fighter
{
    [Header("BombThrower")]

    [SerializeField]
    [Tooltip("The prefab of the bomb to throw during the Throw attack.")]
    private Mine bombPrefab = null;

    [SerializeField]
    [Tooltip("The node to spawn the bomb from during the Throw attack, when facing right.")]
    private Transform bombNodeR = null;

    [SerializeField]
    [Tooltip("The node to spawn the bomb from during the Throw attack, when facing left.")]
    private Transform bombNodeL = null;

    [SerializeField]
    [Tooltip("The SoundEffect to play on the Bomb when it is launched.")]
    private SoundEffect launchBombSFX = null;

    /// <summary>
    /// The spawned bomb still parented to this thrower, or null; set by SpawnBomb and cleared only
    /// by a successful launch.
    /// </summary>
    private Mine currentHeldBomb = null;
    /// <summary>
    /// Child object whose Node TopDownPosition becomes the trajectory's destination at launch.
    /// </summary>
    private GameObject bombTargetMarker = null;


    protected override void Initialize()
    {
        base.Initialize();

        // Add a target marker for where to land the bomb (follows the target)
        GameObject markerGO = new GameObject("BombMarker");
        // Parented with worldPositionStays false, so it starts at local zero before its position
        // is set below.
        markerGO.transform.SetParent(this.transform, false);
        Node topdownNode = markerGO.AddComponent<Node>();
        topdownNode.transform.position = this.Root.TopDownPosition.WorldSpaceVector;
        this.bombTargetMarker = markerGO;
    }

    private Transform GetCurrentBombSpawnNode()
    {
        // Any facing other than Right uses the left node.
        if (this.CurrentFacingBlend == BlendDirection.Right)
        {
            return this.bombNodeR;
        }
        else
        {
            return this.bombNodeL;
        }
    }

    // Anticipate where the target will be when the bomb lands, because otherwise they'll avoid bomb
    private void MoveBombMarkerToTarget()
    {
        Vector3 predictedMarkerPosition;
        if (this.IsAIControlled)
        {
            // Anticipate movement of target
            WorldObject target = (this.Brain as BrainAIFighter).CurrentTarget;
            // With no target the marker keeps its last position, and a following launch aims
            // there.
            if (target == null)
            {
                return;
            }

            predictedMarkerPosition = target.transform.position;
            Mine minePrefab = this.bombPrefab.GetComponent<Mine>();
            if (minePrefab.IsTriggeredByLanding)
            {
                // Anticipate the target moving towards this, and have the mine land closer to self
                float t = Mathf.InverseLerp(0, 3, minePrefab.NumBouncesBeforeLanding);
                // t runs 0..1 over 0 to 3 bounces, then lerping toward 0 by 0.4 scales it by 0.6.
                // E.g. 3 bounces: t 1 becomes 0.6, putting the marker 60% of the way from the
                // target toward the thrower; 0 bounces leaves it on the target.
                t = Mathf.Lerp(t, 0, 0.4f); // How much to anticipate
                predictedMarkerPosition = Vector3.Lerp(predictedMarkerPosition, this.transform.position, t);
            }
        }
        else
        {
            // Without AI control, the throw goes a fixed four tiles along the facing direction.
            predictedMarkerPosition = this.transform.position + ((Vector3)this.Root.FaceDirection * (4 * Consts.TileSize.x));
        }

        this.bombTargetMarker.transform.position = predictedMarkerPosition;
    }

    protected enum AttackAnimID
    {
        ThrowBomb = 0
    }

    protected class BombThrowerStateMachine : Fighter.FighterStateMachine
    {
        protected class Attacking : Fighter.FighterStateMachine.Attacking
        {
            private static void Handle(StateMachine.Instance instance, BombThrower.Messages.SpawnBomb msg)
            {
                BombThrower thisBomber = instance.User as BombThrower;
                // A held bomb makes this message a no-op, so repeated SpawnBomb messages never
                // stack bombs.
                if (thisBomber.currentHeldBomb == null)
                {
                    Transform spawnNode = thisBomber.GetCurrentBombSpawnNode();
                    // Spawned at the hand node's 2D position, raised to the thrower's total
                    // height.
                    TopDown2DVector spawnPosition = new TopDown2DVector((Vector2)spawnNode.position, thisBomber.BipedController.TotalHeight);
                    Mine bomb = Mine.Spawn(thisBomber.bombPrefab, spawnPosition, new DamageOwner(thisBomber), 0);
                    thisBomber.currentHeldBomb = bomb;
                    // Keeps world position while parenting, so the held bomb moves along with the
                    // thrower.
                    bomb.transform.SetParent(thisBomber.transform, true);

                    // Disable movement of bomb
                    BipedController2D bombBiped = bomb.GetComponent<BipedController2D>();
                    // MoveScale 0 stops the bomb's own controller from moving it while held; the
                    // launch sets it back to 1.
                    bombBiped.DesiredBiped2d.MoveScale = 0;

                    thisBomber.MoveBombMarkerToTarget();
                }
            }

            private static void Handle(StateMachine.Instance instance, BombThrower.Messages.LaunchBomb msg)
            {
                BombThrower thisBomber = instance.User as BombThrower;
                if (thisBomber.currentHeldBomb != null)
                {
                    Mine bomb = thisBomber.currentHeldBomb;
                    BipedController2D bombBiped = bomb.GetComponent<BipedController2D>();

                    // Refreshes the marker so the throw aims at the target's latest predicted
                    // spot, not where it was at spawn.
                    thisBomber.MoveBombMarkerToTarget();
                    GameObject targetMarker = thisBomber.bombTargetMarker;

                    // Calculate the launch trajectory
                    Trajectory bombTrajectory = new Trajectory(bombBiped.Root.TopDownPosition, targetMarker.GetComponent<Node>().TopDownPosition, bombBiped.GravityScale);
                    // Height 48 goes to the solver, and only the high arc's launch velocity is
                    // used below.
                    bombTrajectory.CalculateTrajectoryForHeight(48f);

                    // If the calculated trajectory is bad, don't launch
                    if (bombTrajectory.IsValid == false)
                    {
                        // The bomb stays held and attached, so a later LaunchBomb can try again.
                        return;
                    }

                    // Detach from self & launch the bomb
                    bomb.Detach();
                    // Cleared right after detaching, so SpawnBomb can create the next bomb.
                    thisBomber.currentHeldBomb = null;
                    // The high arc's y component becomes vertical speed, and its x becomes ground
                    // move speed along the normalized direction.
                    float launchHeight = bombTrajectory.HighArc.LaunchVelocity.y;
                    float launchSpeed = bombTrajectory.HighArc.LaunchVelocity.x;
                    bombBiped.SetVerticalSpeed(launchHeight);
                    bombBiped.ConfigBiped2d.MoveSpeed = launchSpeed;
                    bombBiped.DesiredBiped2d.MoveScale = 1;
                    bombBiped.DesiredBiped2d.MoveDirection = ((Vector2)bombTrajectory.Direction).normalized;

                    // Play Sound
                    if (thisBomber.launchBombSFX != null)
                    {
                        Singleton<SoundManager>.Instance.PlaySoundOn(thisBomber.launchBombSFX, bomb, NodeID.Root);
                    }
                }
            }
        }
    }
}
