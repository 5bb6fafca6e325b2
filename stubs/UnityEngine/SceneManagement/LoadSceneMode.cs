// Stand-in for the Unity engine's LoadSceneMode.
namespace UnityEngine.SceneManagement
{
    /// <summary>How a scene is loaded.</summary>
    public enum LoadSceneMode
    {
        /// <summary>Unloads the other scenes (not the DontDestroyOnLoad objects).</summary>
        Single = 0,

        /// <summary>Adds the scene to those loaded.</summary>
        Additive = 1,
    }
}
