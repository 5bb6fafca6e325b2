using UnityEngine;

/// <summary>
/// Boar brain that, for a Melee1 charge without a target, picks one random direction per attack
/// that does not move it away from its home zone.
/// </summary>
public class BrainAIWildBoar : BrainAIFighter
{
    private bool hasPickedDirectionForAttack;

    protected override void ConfigureFighterForAttack(System.Enum attackType)
    {
        base.ConfigureFighterForAttack(attackType);
        // The flag is cleared for every new attack so that a fresh direction is rolled once.
        this.hasPickedDirectionForAttack = false;
    }

    protected override void UpdateDirectionForCurrentAttack()
    {
        base.UpdateDirectionForCurrentAttack();
        // With a target the base direction is kept and no random pick is made.
        if (this.CurrentTarget != null)
        {
            this.hasPickedDirectionForAttack = true;
        }

        Fighter fighter = (Fighter)this.ControlledObject;
        if (!this.hasPickedDirectionForAttack && fighter.CurrentAttackType.Equals(Fighter.AttackType.Melee1))
        {
            // If full octant directions are closer to the target than cardinal, use full octants, otherwise use cardinals.
            TopDown2DVector targetPos = this.HomeZone.Root.TopDownPosition;
            TopDown2DVector toTarget = targetPos - fighter.Root.TopDownPosition;
            float distSqrToTarget = toTarget.GameSpaceXY.sqrMagnitude;

            System.Collections.Generic.List<Vector2> availableDirections = new System.Collections.Generic.List<Vector2>();
            foreach (Vector2 direction in MelbeTiaGames.Tools.Vector2Utilities.OctantDirections)
            {
                TopDown2DVector posInDirection = fighter.Root.TopDownPosition + new TopDown2DVector(direction);

                // This isn't true distance to target, just doing squared world distance
                TopDown2DVector toTargetFromPosInDir = targetPos - posInDirection;
                float distSqrToTargetFromPosInDir = toTargetFromPosInDir.GameSpaceXY.sqrMagnitude;
                // Uses <= so that directions which leave the distance unchanged count too. At the
                // home point itself every octant moves away, so the cardinal fallback applies.
                if (distSqrToTargetFromPosInDir <= distSqrToTarget)
                {
                    availableDirections.Add(direction);
                }
            }

            if (availableDirections.Count == 0)
            {
                // No octants are closer, so use cardinals.
                availableDirections.AddRange(MelbeTiaGames.Tools.Vector2Utilities.CardinalDirections);
            }

            // Pick a random item from available directions and write to fighter
            int randIndex = UnityEngine.Random.Range(0, availableDirections.Count);

            Vector2 randomMoveDirection = availableDirections[randIndex];
            fighter.WantsTo.MoveDirection = randomMoveDirection;
            fighter.WantsTo.FaceDirection = randomMoveDirection;

            // Set this so we don't choose another random direction next update
            this.hasPickedDirectionForAttack = true;
        }
    }


    protected new class BrainAIWildBoarStateMachine : BrainAIFighter.BrainAIFighterStateMachine
    {
        protected class Normal : BrainAIFighterStateMachine.Normal
        {
        }
    }
}
