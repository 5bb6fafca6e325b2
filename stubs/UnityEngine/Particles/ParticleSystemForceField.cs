// Stand-in for the Unity engine's ParticleSystemForceField: a component that would pull particles.
namespace UnityEngine
{
    /// <summary>
    /// Force field acting on particles.
    /// </summary>
    public sealed class ParticleSystemForceField : Behaviour
    {
    }
}
