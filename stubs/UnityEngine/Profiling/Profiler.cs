// Stand-in for the Unity engine's UnityEngine.Profiling namespace (the scripts import it; none of its members is called).
namespace UnityEngine.Profiling
{
    /// <summary>Profiling markers.</summary>
    public static class Profiler
    {
    }
}
