using MelbeTiaGames.Host;
using MelbeTiaGames.Sparklite.UI;
using MelbeTiaGames.Tests.Combat;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace MelbeTiaGames.Tests.Menus
{
    /// <summary>
    /// Job 37: in-game dialogs: the system message dialog the pause menu asks through.
    /// </summary>
    public class DialogTests : ArenaTest
    {
        /// <summary>
        /// Co-op before the companion joins tells so in a message closed with OK; quitting asks first: while asked,
        /// the pause menu's buttons take no input and the game's actions are off; the cancel choice returns to the
        /// menu's Quit button, the confirm choice loads the title screen.
        /// </summary>
        [Fact]
        public void SystemMessagesTellAndAskWhileTheMenuBehindWaits()
        {
            Screens.Arena();
            Rewired.ReInput.mapping.AddAction(RewiredConsts.Action.Misc_PauseScene, "Pause", 0);
            Screens.Press(RewiredConsts.Action.Misc_PauseScene);
            PauseMenu pause = Object.FindObjectOfType<PauseMenu>();

            Submit(pause, "CoOp");
            SystemMessageDialog message = Object.FindObjectOfType<SystemMessageDialog>();
            Assert.Equal("coOpLockedTitle", Screens.TextOf(message.transform.Find("Title")));
            Assert.Equal("OK", Screens.TextOf(Selected().transform));
            Assert.False(pause.transform.Find("Quit").GetComponent<Selectable>().interactable);
            Screens.Press(RewiredConsts.Action.UI_Submit);
            Screens.Wait(0.5f);
            Assert.True(message == null);
            Assert.True(pause.transform.Find("Quit").GetComponent<Selectable>().interactable);

            Submit(pause, "Quit");
            message = Object.FindObjectOfType<SystemMessageDialog>();
            Assert.Equal("quitConfirmDescription", Screens.TextOf(message.transform.Find("Description")));
            Assert.Equal("quitCancelButtonLabel", Screens.TextOf(Selected().transform));
            Assert.False(Held(RewiredConsts.Action.Misc_PauseScene));
            Screens.Press(RewiredConsts.Action.UI_Submit);
            Screens.Wait(0.5f);
            Assert.Equal("Quit", Selected().name);
            Assert.True(pause != null);
            Assert.True(Held(RewiredConsts.Action.Misc_PauseScene));

            StartScenes.Register();
            Submit(pause, "Quit");
            Selected().transform.parent.Find("ButtonB").GetComponent<Selectable>().Select();
            Screens.Press(RewiredConsts.Action.UI_Submit);
            RunUntil(() => SceneManager.GetSceneByName("Title").isLoaded);
            Assert.Equal(1f, Time.timeScale);
            Assert.Empty(EngineLoop.Exceptions);
        }

        private static bool Held(int action)
        {
            Player.Primary.Input.SetButton(action, true);
            bool held = Player.Primary.Input.GetButton(action);
            Player.Primary.Input.SetButton(action, false);
            return held;
        }

        private static GameObject Selected()
        {
            return EventSystem.current.currentSelectedGameObject;
        }

        private static void Submit(Component menu, string path)
        {
            menu.transform.Find(path).GetComponent<Selectable>().Select();
            Screens.Press(RewiredConsts.Action.UI_Submit);
            Screens.Wait(0.5f);
        }
    }
}
