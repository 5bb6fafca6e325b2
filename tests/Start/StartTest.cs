using MelbeTiaGames.Host;
using MelbeTiaGames.Sparklite.UI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace MelbeTiaGames.Tests.Start
{
    /// <summary>
    /// Base of the start's tests: the scenes are built as the host builds them, and the game's
    /// statics that outlive the engine's reset (players, the Singletons flag) start afresh.
    /// </summary>
    public abstract class StartTest : EngineTest
    {
        protected StartTest()
        {
            StartScenes.Register();
            LauncherScenes.Register();
            LevelManager.IsSingletonSceneLoaded = false;
            Player.Secondary?.Destroy();
            Player.Primary?.Destroy();
        }

        /// <summary>
        /// The current level manager's state, without its enclosing classes' names.
        /// </summary>
        protected static string LevelState
        {
            get
            {
                string name = LevelManager.Instance?.StateMachineInstance?.CurrentStateName;
                return name?.Substring(name.LastIndexOf('+') + 1);
            }
        }

        /// <summary>
        /// Clicks the button on <paramref name="target"/>'s object as a player's pointer would.
        /// </summary>
        protected static void Click(Component target)
        {
            target.GetComponent<Button>().OnPointerClick(new PointerEventData(EventSystem.current));
        }

        /// <summary>
        /// Whether the scene <paramref name="name"/> is loaded.
        /// </summary>
        protected static bool IsLoaded(string name)
        {
            return SceneManager.GetSceneByName(name).isLoaded;
        }

        /// <summary>
        /// Loads "Title" straight away, as the editor's play button would, and runs it until the
        /// title screen shows.
        /// </summary>
        protected static TitleScreenDialog OpenTitle()
        {
            SceneManager.LoadScene("Title");
            RunUntil(() => Object.FindObjectOfType<TitleScreenDialog>() != null);
            return Object.FindObjectOfType<TitleScreenDialog>();
        }
    }
}
