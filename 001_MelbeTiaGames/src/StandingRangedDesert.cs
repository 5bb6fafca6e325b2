using UnityEngine;

/// <summary>
/// An enemy that shoots a projectile at the player from a stationary actor.
/// </summary>
public class StandingRangedDesert : StandingRanged
{
    protected override Projectile ShootProjectile()
    {
        var brainAi = (BrainAIFighter)this.Brain;
        var result = base.ShootProjectile();
        // The base returns null when nothing was fired, so homing is only set on a real
        // projectile.
        if (result != null && brainAi.CurrentTarget != null)
        {
            // Make the projectile home in on the player.
            result.SetHomingTarget(brainAi.CurrentTarget, 90f, 8, 0.0f, 0.5f);
        }

        return result;
    }
}
