// Stand-in for the Unity engine's UnityEngine.Assertions namespace (the scripts import it; none of its members is called).
namespace UnityEngine.Assertions
{
    /// <summary>Assertion helpers.</summary>
    public static class Assert
    {
    }
}
