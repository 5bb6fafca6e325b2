using System.Linq;

using UnityEngine;

using MelbeTiaGames;
using MelbeTiaGames.Tools;
using MelbeTiaGames.StateMachine;

using StateMachine = MelbeTiaGames.StateMachine.StateMachine;

public class BrainAIJetpackGremlin : BrainAIFighter
{
    /// ----------------------------------------------------------------
    /// <summary>
    ///     Gets the object targeted.
    ///     There is no locating for this AI type, it is just hard coded to the player.
    /// </summary>
    /// <value>The current target.</value>
    /// ----------------------------------------------------------------
    public override WorldObject CurrentTarget
    {
        // Always the first player's object, so targeting ignores PotentialTargets; this throws if
        // that player has no object.
        get { return Player.FromIndex( 0 ).PlayerObject.GetComponent<WorldObject>(); }
    }

    private const float WanderMarkerSizeRadius = 32f;

    private const string AttackGoalID = "BombDrop";
    private const string RestGoalID = "Rest";

    private float wanderHomeZoneAngle;
    private float markerOffsetRadius;

    /// ----------------------------------------------------------------
    /// <summary>
    /// LateInitialize override.
    /// </summary>
    /// ----------------------------------------------------------------
    protected override void LateInitialize()
    {
        base.LateInitialize();

        // The starting heading is the gremlin's bearing from the home zone centre, so the wander
        // circle begins where it spawned.
        Vector2 direction = ControlledObject.Root.TopDownPosition.WorldSpaceVector - this.HomeZone.Root.TopDownPosition.WorldSpaceVector;
        this.wanderHomeZoneAngle = MelbeTiaGames.Tools.Vector2Utilities.GetHeadingFromDirection( direction.normalized );

        // The marker orbits halfway between the inner and outer radius; for example radii 100 and
        // 300 give an orbit radius of 200.
        this.markerOffsetRadius = ( this.HomeZone.InnerRadius + this.HomeZone.OuterRadius ) / 2;

        // The marker must exist before it is moved, and the wander choice hands this same marker
        // out as the destination.
        this.CreateNavMarker();
        this.MoveNavMarkerToWanderDestination();
    }

    /// ----------------------------------------------------------------
    /// <summary>
    /// Gets goal which should kill the current Fighter's target.
    /// </summary>
    /// ----------------------------------------------------------------
    protected override Goal GetKillGoalForTarget( WorldObject target )
    {
        // Every target gets the same bomb-drop goal; the target argument is not used.
        return this.BuildAttackGoalForGremlin();
    }

    /// <summary>
    /// Called on each brain update while wandering, so the marker keeps moving around the zone
    /// ahead of the gremlin.
    /// </summary>
    private void UpdateNavMarkerForWandering()
    {
        // Handle Gremlin turning around on the inside edge of its home zone
        TopDown2DVector direction = this.ControlledObject.Root.GetGroundPointBelowNode() - this.HomeZone.Root.TopDownPosition;
        // This is the point on the orbit circle in the gremlin's current direction from the zone
        // centre.
        TopDown2DVector edgeOffset = direction.Normalized() * this.markerOffsetRadius;

        Vector3 lineStart = this.HomeZone.Root.TopDownPosition.WorldSpaceVector;
        Vector3 lineEnd = ( this.HomeZone.Root.TopDownPosition + edgeOffset ).WorldSpaceVector;
        Debug.DrawLine( lineStart, lineEnd, Color.yellow );

        TopDown2DVector markerPosition = this.NavMarker.TopDownPosition;
        Debug.DrawLine( this.HomeZone.Root.TopDownPosition.WorldSpaceVector, markerPosition.WorldSpaceVector, Color.green );

        TopDown2DVector directionFromEdge = markerPosition - ( this.HomeZone.Root.TopDownPosition + edgeOffset );
        float markerToEdgeDistance = directionFromEdge.Magnitude;
        // When the marker is within 32 units of that point the gremlin has caught up, so the
        // heading is pushed forward; otherwise the angle is kept.
        if ( markerToEdgeDistance <= BrainAIJetpackGremlin.WanderMarkerSizeRadius )
        {
            float distanceFromZoneBorder = BrainAIJetpackGremlin.WanderMarkerSizeRadius - markerToEdgeDistance;
            TopDown2DVector toMarkerCenter = directionFromEdge.Normalized() * distanceFromZoneBorder;

            // Only the direction of this sum is used, so it adds a heading turn to the angle
            // rather than moving the marker by a distance.
            TopDown2DVector wanderDestination = ( markerPosition + toMarkerCenter ).Normalized();

            var degrees = MelbeTiaGames.Tools.Vector2Utilities.GetHeadingFromDirection( wanderDestination.GameSpaceXY );
            this.wanderHomeZoneAngle += degrees;
        }

        // Runs even when the angle did not change, so the marker always sits on the orbit at the
        // current heading.
        this.MoveNavMarkerToWanderDestination();
    }

    /// <summary>
    /// Leads the target by its fall time, so a bomb dropped here lands where the target will be.
    /// </summary>
    private void UpdateNavMarkerForAttacking()
    {
        WorldObject target = this.CurrentTarget;

        if ( target != null )
        {
            BipedController2D targetController = target.GetExpectedComponent<BipedController2D>();

            // compute expected point of impact by player (where we want to put the marker)
            // - this only works for player gameplay, removing the requirement for AI decisions about the marker

            float heightDiff = Mathf.Min( ( target.Root.TopDownPosition.GameHeight - this.ControlledObject.Root.TopDownPosition.GameHeight ), 0f );
            // heightDiff is clamped to zero or below, so the square root is only real if gravity
            // in Y units is negative; a target above the gremlin gives zero time and no lead.
            float time = Mathf.Sqrt( 2f * heightDiff / Consts.CurrentGravityInYUnits );

            // Example: velocity (4, 0) and a fall time of 0.5 puts the marker 2 units ahead of the
            // target.
            TopDown2DVector targetPosition = target.Root.TopDownPosition + TopDown2DVector.FromGameSpace( targetController.Velocity ) * time;

            this.NavMarker.transform.position = targetPosition.WorldSpaceVector;
        }
    }

    private void MoveNavMarkerToWanderDestination()
    {
        // Rotate around home zone with a dynamic radius:
        Vector2 offsetTarget = MelbeTiaGames.Tools.Vector2Utilities.GetDirectionFromHeading( this.wanderHomeZoneAngle ) * this.markerOffsetRadius;
        this.NavMarker.transform.position = ( this.HomeZone.Root.TopDownPosition + new TopDown2DVector( offsetTarget ) ).WorldSpaceVector;
    }

    /// ----------------------------------------------------------------
    /// <summary>
    ///     Builds the attack goal for the JetpackGremlin Fighter.
    /// </summary>
    /// <returns>The attack goal for gremlin.</returns>
    /// ----------------------------------------------------------------
    private Goal BuildAttackGoalForGremlin()
    {
        var gremlin = (JetpackGremlin)this.ControlledObject;
        var attackGoal = new GoalDynamic( this, BrainAIJetpackGremlin.AttackGoalID );
        // The attack is queued before the move, and the move timeout is the bomb drop duration
        // plus 1 second, so the gremlin follows the marker while bombing.
        attackGoal.QueueTask( new TaskAttack( Fighter.AttackType.Ranged1 ) );
        attackGoal.QueueTask( new TaskNavToDestination( this.NavMarker, 1f, true, 2.5f, gremlin.BombDropDuration + 1f ) );

        return attackGoal;
    }

    /// ----------------------------------------------------------------
    /// <summary>
    ///     Builds the resting goal for gremlin.
    /// </summary>
    /// <returns>The resting goal for gremlin.</returns>
    /// ----------------------------------------------------------------
    private Goal BuildRestingGoalForGremlin()
    {
        // We're a dynamic goal so the notify for interrupt will happen.
        var restGoal = new GoalDynamic( this, BrainAIJetpackGremlin.RestGoalID );

        // Waits on FinishedResting before the goal counts as complete, so the gremlin logic
        // decides how long the rest lasts.
        restGoal.QueueTask( new TaskCustomAction<JetpackGremlin.Messages.GoToRest, JetpackGremlin.Notify.FinishedResting>() );

        return restGoal;
    }

    /// <summary>
    /// Update runs in every state, so the marker keeps being updated outside Normal too.
    /// </summary>
    protected class BrainAIJetpackGremlinStateMachine : BrainAIFighter.BrainAIFighterStateMachine
    {
        /// <summary>
        /// Handle Brain Update, and do stuff relative to the nav marker
        ///  - right now this is for updating position of nav marker on each brain update
        /// </summary>
        /// <param name="instance"></param>
        /// <param name="msg"></param>
        private static void Handle( StateMachine.Instance instance, Brain.Messages.Update msg )
        {
            // always continue on as well:
            StateNextHandler( instance, ref msg );

            BrainAIJetpackGremlin ai = (BrainAIJetpackGremlin)instance.User;
            var gremlin = (JetpackGremlin)ai.ControlledObject;
            {
                // Any goal that is not a wander, including rest, makes the marker follow the
                // predicted landing point.
                bool isWandering = ai.CurrentGoal is GoalWander;

                if ( isWandering )
                {
                    ai.UpdateNavMarkerForWandering();
                }
                else
                {
                    ai.UpdateNavMarkerForAttacking();
                }
            }
        }

        protected class Normal : BrainAIFighter.BrainAIFighterStateMachine.Normal
        {
            /// <summary>
            ///     Handles the choose wander decision.
            /// </summary>
            /// <param name="instance">Instance.</param>
            /// <param name="msg">Message.</param>
            private static void Handle( StateMachine.Instance instance, BrainAIFighter.Messages.ChooseWanderDestination msg )
            {
                BrainAIJetpackGremlin ai = (BrainAIJetpackGremlin)instance.User;

                // Wander always targets the shared marker, which Update keeps moving around the
                // home zone.
                msg.DecisionResults.WanderDestinationNode = ai.NavMarker;

                msg.DecisionResults.WasDecisionMade = true;
            }

            /// <summary>
            /// Handle damage accepted: if a hero was hit, cancel the bomb dropping and pass the notify on.
            /// </summary>
            /// <param name="instance"></param>
            /// <param name="msg"></param>
            private static void Handle( StateMachine.Instance instance, Health.Notify.DamageAccepted msg )
            {
                // Only hits on a Hero cancel the bomb drop and reach later handlers; other damage
                // notices stop here.
                if ( msg.Victim is Hero )
                {
                    BrainAIJetpackGremlin ai = (BrainAIJetpackGremlin)instance.User;
                    var gremlin = (JetpackGremlin)ai.ControlledObject;
                    gremlin.CancelBombDropping();

                    StateNextHandler( instance, ref msg );
                }
            }

            /// ----------------------------------------------------------------
            /// <summary>
            ///     Handles the goal completed message.
            ///     Gremlins randomly go to rest after an attack.
            /// </summary>
            /// <param name="instance">instance.</param>
            /// <param name="msg">Message.</param>
            /// ----------------------------------------------------------------
            private static void Handle( StateMachine.Instance instance, BrainAIFighter.Notify.GoalCompleted msg )
            {
                StateNextHandler( instance, ref msg );

                var isDynamicGoal = msg.Goal is GoalDynamic;
                if ( isDynamicGoal && ( (GoalDynamic)msg.Goal ).ID == AttackGoalID )
                {
                    // A 100 chance means the gremlin rests after every bomb drop, if RandomChance
                    // takes a percentage.
                    if ( RandomUtilities.RandomChance( 100 ) )
                    {
                        BrainAIJetpackGremlin brain = (BrainAIJetpackGremlin)instance.User;
                        Goal go2rest = brain.BuildRestingGoalForGremlin();
                        // Locking must follow the add, or the rest goal could not go into the
                        // list.
                        brain.TryAddGoal( go2rest );

                        // Gremlin logic will be disabled so we have to prevent the idle/rest goal from being overwritten.
                        brain.IsGoalListLockedHACK = true;

                        // clear my gremlins potential targets to prevent target locating while resting
                        brain.PotentialTargets.Clear();
                    }
                }
            }
        }
    }
}
