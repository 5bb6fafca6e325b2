namespace MelbeTiaGames.Tools
{
    using UnityEngine;

    public static class ParticleSystemExtensions
    {
        /// <summary>
        /// Gets a value indicating whether the system has stopped emitting and has no particle
        /// left.
        /// </summary>
        public static bool IsExhausted(this ParticleSystem particleSystem)
        {
            return !particleSystem.IsAlive();
        }
    }
}
