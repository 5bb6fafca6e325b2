// Stand-in for the post-processing stack's PostProcessingBehaviour: holds the profile of the camera;
// nothing is drawn.
namespace UnityEngine.PostProcessing
{
    /// <summary>
    /// Applies a <see cref="PostProcessingProfile"/> to its camera.
    /// </summary>
    public sealed class PostProcessingBehaviour : MonoBehaviour
    {
        /// <summary>
        /// Profile applied.
        /// </summary>
        public PostProcessingProfile profile;
    }
}
