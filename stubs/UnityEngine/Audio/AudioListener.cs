// Stand-in for the Unity engine's AudioListener: the ears of the scene; nothing is heard here.
namespace UnityEngine
{
    /// <summary>
    /// Where sounds are heard from.
    /// </summary>
    public sealed class AudioListener : Behaviour
    {
    }
}
