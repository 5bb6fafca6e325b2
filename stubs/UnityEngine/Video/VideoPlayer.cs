// Stand-in for the Unity engine's VideoPlayer: a component that would play a video; nothing plays.
namespace UnityEngine.Video
{
    /// <summary>
    /// Plays a video.
    /// </summary>
    public sealed class VideoPlayer : Behaviour
    {
    }
}
