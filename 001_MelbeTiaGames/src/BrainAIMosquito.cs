using UnityEngine;

using MelbeTiaGames;
using MelbeTiaGames.StateMachine;
using MelbeTiaGames.Tools;

/// <summary>
/// An AI for the mosquito, which attacks the player directly.
/// </summary>
public class BrainAIMosquito : BrainAIFighter
{
    /// <summary>
    /// Set at most once per attack, so the move direction stays fixed for the whole attack.
    /// </summary>
    private bool hasPickedDirectionForAttack = false;

    /// ----------------------------------------------------------------
    /// <summary>
    /// Configures the Fighter for attack and resets the picked attack direction.
    /// </summary>
    /// <param name="attackType">The type of attack.</param>
    /// ----------------------------------------------------------------
    protected override void ConfigureFighterForAttack( System.Enum attackType )
    {
        base.ConfigureFighterForAttack( attackType );
        // Each new attack may pick a direction again.
        this.hasPickedDirectionForAttack = false;
    }

    /// ----------------------------------------------------------------
    /// <summary>
    /// Updates the direction for current attack.
    /// </summary>
    /// ----------------------------------------------------------------
    protected override void UpdateDirectionForCurrentAttack()
    {
        base.UpdateDirectionForCurrentAttack();

        if ( this.CurrentTarget != null )
        {
            // With a target, the base direction stands and the home-zone move below is skipped.
            this.hasPickedDirectionForAttack = true;
        }

        var fighter = (Fighter)this.ControlledObject;

        // Stupid hack make the fighter move towards the home zone.  This needs to evolve into 
        // smarter logic.
        if ( !this.hasPickedDirectionForAttack && fighter.CurrentAttackType.Equals( Fighter.AttackType.Melee1 ) )
        {
            TopDown2DVector homeZoneCenter = this.HomeZone.Root.TopDownPosition;
            TopDown2DVector distanceFromZoneCenter = homeZoneCenter - fighter.Root.TopDownPosition;

            // Check moving in perfect cardinal and octant directions and see if we will get closer to the home zone.
            // If we don't get closer, cancel the octant direction.
            float prevDistanceSq = distanceFromZoneCenter.GameSpaceXY.sqrMagnitude;
            var validOctantDirections = new System.Collections.Generic.List<Vector2>();
            foreach ( var direction in Vector2Utilities.OctantDirections )
            {
                // A step of one unit in each direction is tried, and only directions that do not
                // take the fighter away from the zone centre are kept.
                TopDown2DVector destination = ( fighter.Root.TopDownPosition + new TopDown2DVector( direction ) );

                float distance = ( homeZoneCenter - destination ).GameSpaceXY.sqrMagnitude;
                if ( distance <= prevDistanceSq )
                {
                    validOctantDirections.Add( direction );
                }
            }

            if ( validOctantDirections.Count == 0 )
            {
                // When no octant step gets closer, a random cardinal direction is used so the list
                // is never empty.
                validOctantDirections.AddRange( Vector2Utilities.CardinalDirections );
            }

            int randomDirectionIndex = UnityEngine.Random.Range( 0, validOctantDirections.Count );
            var directionToMove = validOctantDirections[randomDirectionIndex];
            fighter.WantsTo.MoveDirection = directionToMove;
            fighter.WantsTo.FaceDirection = directionToMove;
            this.hasPickedDirectionForAttack = true;
        }
    }

    protected class BrainAIMosquitoStateMachine : BrainAIFighter.BrainAIFighterStateMachine
    {
        protected class Normal : BrainAIFighter.BrainAIFighterStateMachine.Normal
        {
        }
    }
}
