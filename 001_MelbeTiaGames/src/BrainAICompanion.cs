using MelbeTiaGames.StateMachine;
using MelbeTiaGames.Tools;
using UnityEngine;

public class BrainAICompanion : BrainAIFighter
{
    private const string FollowHeroGoalID = "FollowHeroGoal";

    [Header("Brain AI Companion")]
    [SerializeField, Tooltip("The distance from the Hero should the Companion try to stay near.")]
    private float distanceFromHero;

    [SerializeField, Tooltip("The angle (degrees) from the Hero's forward face direction that the Companion try to stay near.")]
    private float angleFromHero;

    private Vector2 lastHeroFaceDir;

    private Hero Hero
    {
        get
        {
            return this.Companion.Hero;
        }
    }

    private Companion Companion
    {
        get
        {
            return (Companion)this.ControlledObject;
        }
    }

    protected override void LateInitialize()
    {
        base.LateInitialize();

        this.CreateNavMarker();
        this.SendMsg(new Messages.SetEngaged() { Engaged = Companion.ShouldAutoEngageAI });
    }

    private void UpdateNavMarkerPosition()
    {
        // The marker is only moved while following the Hero, so markers placed for other goals are
        // left in place.
        if (this.CurrentGoal is GoalDynamic && ((GoalDynamic)this.CurrentGoal).ID == BrainAICompanion.FollowHeroGoalID)
        {
            TopDown2DVector restPoint = this.GetHeroRestPosition();
            this.NavMarker.transform.position = restPoint.WorldSpaceVector;
        }
    }

    private TopDown2DVector GetHeroRestPosition()
    {
        // Interacting: stay behind the Hero exactly (target is below node so that it doesn't try to go inside
        // the Hero's Boss Door).
        if (this.Hero.IsInteracting)
        {
            // While the Hero interacts, the companion targets the ground point below its own node,
            // so it stays where it is.
            return this.Companion.Root.GetGroundPointBelowNode();
        }

        // If the Spark gear is equipped and the level wants a bit more light, let's light it up for them.
        Room currentRoom = ((GameLevelManager)Singleton<LevelManager>.Instance).CurrentRoom;
        // Lightness below 1 marks a dim room; with the gear, the companion moves to the Hero's
        // position raised by 4 instead of flanking.
        if (currentRoom != null
            && currentRoom.Lightness < 1.0f
            && this.Hero.Inventory.HasGearThatEnablesFunctionality(GearAttribute.GearEnabledFunctionality.SparkLight))
        {
            return this.Hero.Root.TopDownPosition + TopDown2DVector.FromGameSpace(Vector2.zero, 4);
        }

        // We target two points, one relative to each side of the Hero's forward-facing direction.
        // We pick the one that is closest to the Companion.
        Vector2 hFaceDir = this.Hero.BipedController.MoveDirection;
        // The Hero's last non-zero move direction is used as the facing. Before the Hero has
        // moved at all, the companion stays where it is.
        if (hFaceDir != Vector2.zero)
        {
            this.lastHeroFaceDir = hFaceDir;
        }
        else
        {
            hFaceDir = this.lastHeroFaceDir;
        }

        if (hFaceDir == Vector2.zero)
        {
            return this.Companion.Root.GetGroundPointBelowNode();
        }

        Vector2 clockwiseRotatedVec = hFaceDir.RotateClockwiseByRadians(this.angleFromHero * Mathf.Deg2Rad);
        Vector2 counterClockwiseRotatedVec = hFaceDir.RotateClockwiseByRadians(-this.angleFromHero * Mathf.Deg2Rad);
        Vector2 relativeVecCW = clockwiseRotatedVec * this.distanceFromHero;
        Vector2 relativeVecCCW = counterClockwiseRotatedVec * this.distanceFromHero;
        TopDown2DVector targetPointCW = this.Hero.Root.TopDownPosition + TopDown2DVector.FromGameSpace(relativeVecCW);
        TopDown2DVector targetPointCCW = this.Hero.Root.TopDownPosition + TopDown2DVector.FromGameSpace(relativeVecCCW);

        TopDown2DVector chosenPoint;
        float distToTargetPointCWSq = (targetPointCW - this.ControlledObject.Root.TopDownPosition).SqrMagnitude;
        float distToTargetPointCCWSq = (targetPointCCW - this.ControlledObject.Root.TopDownPosition).SqrMagnitude;
        // Picking the nearer of the two mirrored points keeps the companion from crossing behind
        // the Hero every time the Hero turns; on a tie the counter-clockwise point is chosen.
        if (distToTargetPointCWSq < distToTargetPointCCWSq)
        {
            chosenPoint = targetPointCW;
        }
        else
        {
            chosenPoint = targetPointCCW;
        }

        return chosenPoint;
    }

    protected class BrainAICompanionStateMachine : BrainAIFighter.BrainAIFighterStateMachine
    {
        /// <summary>
        /// State for handling actions while following Hero around.
        /// </summary>
        protected class Normal : BrainAIFighter.BrainAIFighterStateMachine.Normal
        {
            private static void Handle(StateMachine.Instance instance, Brain.Messages.Update msg)
            {
                // The marker is moved after the base update so it reflects this frame's Hero
                // position.
                StateNextHandler(instance, ref msg);

                // Move the Companion's nav markers around after handling the Update event.
                BrainAICompanion companion = (BrainAICompanion)instance.User;
                companion.UpdateNavMarkerPosition();
            }

            private static void Handle(StateMachine.Instance instance, Messages.AddGoals msg)
            {
                BrainAICompanion companion = (BrainAICompanion)instance.User;

                // If no goals to perform, follow around the Hero.
                if (!companion.HasGoalsToPerform)
                {
                    GoalDynamic followingGoal = new GoalDynamic(companion, BrainAICompanion.FollowHeroGoalID);
                    // The follow task targets the marker object itself, so moving the marker
                    // redirects the companion without rebuilding the goal.
                    followingGoal.QueueTask(new TaskNavToDestination(companion.NavMarker, 1f, true, 5f, 0f));
                    companion.TryAddGoal(followingGoal);
                }
            }
        }
    }
}
