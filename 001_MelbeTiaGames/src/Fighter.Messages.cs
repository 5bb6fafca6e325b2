public partial class Fighter
{
    public static partial class Messages
    {
        /// <summary>
        /// Makes a companion beep its chatter horn.
        /// </summary>
        public struct BeepChatterHorn
        {
        }

        /// <summary>
        /// Makes a burrowing fighter dig into the ground.
        /// </summary>
        public struct Burrow
        {
        }

        /// <summary>
        /// Makes a burrowed fighter come back out of the ground.
        /// </summary>
        public struct Unburrow
        {
        }

        /// <summary>
        /// Puts a boss into its enraged moment.
        /// </summary>
        public struct Enrage
        {
        }

        /// <summary>
        /// Sent to a fighter when its feet enter deep liquid.
        /// </summary>
        public struct EnteredDeepLiquid
        {
        }

        /// <summary>
        /// Sent to a fighter when its feet leave deep liquid.
        /// </summary>
        public struct ExitedDeepLiquid
        {
        }

        /// <summary>
        /// Sent to a fighter that has fallen into a pit.
        /// </summary>
        public struct FellIntoPit
        {
        }

        /// <summary>
        /// Sent to a fighter standing at the edge of a pit.
        /// </summary>
        public struct TouchingPit
        {
        }

        /// <summary>
        /// Moves a fighter that was hit into its hit reaction.
        /// </summary>
        public struct GoToHitState
        {
        }

        /// <summary>
        /// Moves a fighter on to the next phase of its attack.
        /// </summary>
        public struct GoToNextAttackState
        {
        }

        /// <summary>
        /// Sends a fighter to rest.
        /// </summary>
        public struct GoToRest
        {
        }

        /// <summary>
        /// Starts a boss attacking on its own.
        /// </summary>
        public struct HACKStartAutoAttacking
        {
        }

        /// <summary>
        /// Sent from the body slam animation at the moment of impact.
        /// </summary>
        public struct HandleBodySlamImpact
        {
        }

        /// <summary>
        /// Sent from the fist slam animation at the moment of impact.
        /// </summary>
        public struct HandleFistSlamImpact
        {
        }

        /// <summary>
        /// Sent from the attack animation to launch an acid blob.
        /// </summary>
        public struct LaunchAcidBlob
        {
        }

        /// <summary>
        /// Sent from the attack animation to spawn a bomb in hand.
        /// </summary>
        public struct SpawnBomb
        {
        }

        /// <summary>
        /// Sent from the attack animation to throw the bomb in hand.
        /// </summary>
        public struct LaunchBomb
        {
        }

        /// <summary>
        /// Sent from the attack animation to launch a rocket.
        /// </summary>
        public struct LaunchRocket
        {
        }

        /// <summary>
        /// Sent from the attack animation to fix the position being aimed at.
        /// </summary>
        public struct LockTargetPosition
        {
        }

        /// <summary>
        /// Sent from the attack animation to shoot a projectile.
        /// </summary>
        public struct ShootProjectile
        {
        }

        /// <summary>
        /// Sent from the spawn animation to spawn a gremlin.
        /// </summary>
        public struct SpawnGremlin
        {
        }

        /// <summary>
        /// Sent from the burrow animation to throw up rocks.
        /// </summary>
        public struct SpawnRocks
        {
        }

        /// <summary>
        /// Sent from the claw fishing animation when the claw comes back up.
        /// </summary>
        public struct PullOutClawFishResult
        {
        }

        /// <summary>
        /// Sent from the vacuum animation to spit out the loot of the collected muck.
        /// </summary>
        public struct SpawnMuckVacLoot
        {
        }

        /// <summary>
        /// Makes an exploding fighter leave water where it stood.
        /// </summary>
        public struct SpawnWaterTile
        {
        }

        /// <summary>
        /// Starts the explode sequence of a fighter.
        /// </summary>
        public struct StartExplodeSequence
        {
        }

        /// <summary>
        /// Starts the intro of a boss in its intro cinematic.
        /// </summary>
        public struct StartIntro
        {
        }

        /// <summary>
        /// Makes a fighter sink below the surface.
        /// </summary>
        public struct Sink
        {
        }

        /// <summary>
        /// Makes a sunken fighter come back up.
        /// </summary>
        public struct UnSink
        {
        }

        /// <summary>
        /// Turns on the acid of a fighter.
        /// </summary>
        public struct TurnAcidOn
        {
        }

        /// <summary>
        /// Turns off the acid of a fighter.
        /// </summary>
        public struct TurnAcidOff
        {
        }
    }
}
