public abstract partial class LevelManager
{
    public static partial class Messages
    {
        /// <summary>
        /// The loading scene is gone: the level can spawn its players.
        /// </summary>
        public struct SceneLoaderUnloaded
        {
        }
    }
}
