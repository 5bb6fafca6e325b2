// Stand-in for the Unity engine's Space: the coordinate space of a transform operation.
namespace UnityEngine
{
    /// <summary>The coordinate space used by a transform operation.</summary>
    public enum Space
    {
        /// <summary>World space.</summary>
        World = 0,

        /// <summary>The object's local space.</summary>
        Self = 1,
    }
}
