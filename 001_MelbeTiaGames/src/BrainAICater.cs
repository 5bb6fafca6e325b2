/*
 * Gives Cater enemies a brain that wanders along a path instead of toward free points. On enable,
 * a coroutine waits until the controlled object and its room exist, then caches the path closest
 * to the enemy and aligns the enemy to it. While in the Normal state, the wander decision hands
 * that cached path on. The overridden wander destination is the enemy's own position, so the
 * general wander logic leaves it standing still.
 */
using System.Collections;
using System.Collections.Generic;
using PathCreation;
using MelbeTiaGames.StateMachine;
using MelbeTiaGames.Tools;
using UnityEngine;

public abstract class BrainAICater : BrainAIFighter
{
    private PathCreator wanderPath;

    protected override void LateInitialize()
    {
        base.LateInitialize();
    }

    protected override void OnEnable()
    {
        base.OnEnable();

        // Find the wander path.
        if (this.wanderPath == null)
        {
            // The null check keeps a later re-enable from searching again once a path is cached.
            this.StartCoroutine(this.FindAndCacheWanderPathWhenAble());
        }
    }

    protected override Vector2 GenerateWanderDestination(float exhaustedAttemptPercentage)
    {
        // Cater enemies only wander on paths. If none found, don't wander.
        return (Vector2)this.ControlledObject.Root.TopDownPosition.WorldSpaceVector;
    }

    private IEnumerator FindAndCacheWanderPathWhenAble()
    {
        // These waits must stay in this order, because the second lambda dereferences
        // ControlledObject.
        yield return new WaitUntil(() => this.ControlledObject != null);
        yield return new WaitUntil(() => this.ControlledObject.GetContainingRoom() != null);
        this.FindAndCacheWanderPath();
    }

    private void FindAndCacheWanderPath()
    {
        List<PathCreator> foundPaths = this.ControlledObject.GetContainingRoom().GetComponentsInChildrenPooled<PathCreator>(true);
        // Starting the distance at float.MaxValue lets the first path always win. With no paths,
        // Item1 stays null.
        var closestPath = default((PathCreator, float));
        closestPath.Item2 = float.MaxValue;

        foreach (PathCreator path in foundPaths)
        {
            Vector3 alignedPosition = this.ControlledObject.Root.TopDownPosition.WorldSpaceVector;
            // Squared distances rank the same as real ones without a square root: distances 3 and
            // 4 compare as 9 and 16.
            float testDistSqr = (path.path.GetClosestPointOnPath(alignedPosition) - alignedPosition).sqrMagnitude;
            if (testDistSqr < closestPath.Item2)
            {
                closestPath.Item1 = path;
                closestPath.Item2 = testDistSqr;
            }
        }

        this.wanderPath = closestPath.Item1;
        ((CatersplitterNode)this.ControlledObject).AlignToPathIfHead(this.wanderPath);
        // The list came from a pool and is given back here, so it must not be used after this
        // line.
        ListPool.Free(foundPaths);
    }

    /// <summary>
    /// State machine for driving the brain of Cater enemies.
    /// </summary>
    protected abstract class BrainAICaterStateMachine : BrainAIFighter.BrainAIFighterStateMachine
    {
        /// <summary>
        /// State for handling damage and allowing the player to counter-attack.
        /// </summary>
        protected class Normal : BrainAIFighter.BrainAIFighterStateMachine.Normal
        {
            private static void Handle(StateMachine.Instance instance, BrainAIFighter.Messages.ChooseWanderDestination msg)
            {
                BrainAICater caterBrain = (BrainAICater)instance.User;

                // Cater enemies only wander on paths. If none found, don't wander.
                if (caterBrain.wanderPath != null)
                {
                    // Setting the path here completes the decision and skips later handlers.
                    // Without a path, the message goes on down the chain.
                    msg.DecisionResults.WanderPath = caterBrain.wanderPath;
                    msg.DecisionResults.WasDecisionMade = true;
                }
                else
                {
                    StateNextHandler(instance, ref msg);
                }
            }
        }
    }
}
