// Stand-in for the Unity engine's SortingGroup: a component that would sort its renderers together.
namespace UnityEngine.Rendering
{
    /// <summary>
    /// Sorts the renderers under it as one.
    /// </summary>
    public sealed class SortingGroup : Behaviour
    {
    }
}
