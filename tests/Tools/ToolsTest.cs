using MelbeTiaGames.Host;
using MelbeTiaGames.Tests.Combat;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace MelbeTiaGames.Tests.Tools
{
    /// <summary>
    /// Base of the tools tests: no player and no "Singletons" scene before and after each test (as the
    /// combat tests), and the host's "Singletons" scene for the tests that need no level.
    /// </summary>
    public abstract class ToolsTest : ArenaTest
    {
        /// <summary>
        /// Loads the "Singletons" scene as the host builds it.
        /// </summary>
        protected static void Singletons()
        {
            Objects.RegisterScene("Singletons", StartScenes.BuildSingletons);
            SceneManager.LoadScene("Singletons");
            EngineLoop.RunFrame();
        }

        /// <summary>
        /// Presses <paramref name="key"/> for one frame, then releases it.
        /// </summary>
        protected static void Press(KeyCode key)
        {
            Input.SetKey(key, true);
            EngineLoop.RunFrame();
            Input.SetKey(key, false);
            EngineLoop.RunFrame();
        }

        /// <summary>
        /// Runs frames for <paramref name="seconds"/> of game time.
        /// </summary>
        protected static void RunSeconds(float seconds)
        {
            EngineLoop.RunFrames(Mathf.CeilToInt(seconds / EngineLoop.FrameDeltaTime));
        }
    }
}
