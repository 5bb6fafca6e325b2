public partial class ScorpioTitanPincers
{
    public static class Messages
    {
        /// <summary>
        /// Makes the pincers attack.
        /// </summary>
        public struct PerformAttack
        {
        }

        /// <summary>
        /// Sent from the animation to turn on the collision of the pincers.
        /// </summary>
        public struct EnableCollision
        {
        }

        /// <summary>
        /// Sent from the animation to turn off the collision of the pincers.
        /// </summary>
        public struct DisableCollision
        {
        }

        /// <summary>
        /// Sent from the animation to turn on the attack collision of the pincers.
        /// </summary>
        public struct EnableAttackCollision
        {
        }

        /// <summary>
        /// Sent from the animation to turn off the attack collision of the pincers.
        /// </summary>
        public struct DisableAttackCollision
        {
        }
    }
}
