// Stand-in for the Unity engine's AnimationClip: a handle of an animation asset.
namespace UnityEngine
{
    /// <summary>
    /// An animation asset.
    /// </summary>
    public class AnimationClip : Object
    {
    }
}
