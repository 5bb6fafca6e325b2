using MelbeTiaGames.Host;
using MelbeTiaGames.Sparklite.UI;
using MelbeTiaGames.Tests.Combat;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace MelbeTiaGames.Tests.Menus
{
    /// <summary>
    /// Job 38: pause and options: the pause menu a level opens, its options menu and pages, binding a second player.
    /// </summary>
    public class PauseTests : ArenaTest
    {
        private static UserProfile Profile
        {
            get { return Player.Primary.User.Profile; }
        }

        /// <summary>
        /// Pausing in a level opens the pause menu and stops game time. Its options open the game page, where the
        /// stick turns vibration off in the user's profile, and the audio page, whose volume rows show a meter of
        /// ticks (not a value text) that the stick lowers; Cancel closes a page, Back the options, and Resume the
        /// menu, letting time run again.
        /// </summary>
        [Fact]
        public void PauseOpensTheOptionsWhosePagesChangeTheProfile()
        {
            Screens.Arena();
            Screens.Press(RewiredConsts.Action.Misc_PauseScene);
            PauseMenu pause = Object.FindObjectOfType<PauseMenu>();
            Assert.NotNull(pause);
            Assert.Equal(0f, Time.timeScale);
            Assert.Equal("Resume", EventSystem.current.currentSelectedGameObject.name);

            Submit(pause, "Options");
            Submit(pause, "OptionsMenu/gameOptionsButton");
            Assert.Equal("Language", EventSystem.current.currentSelectedGameObject.name);
            OptionView vibration = Row(pause, "GameOptions/Vibration");
            Assert.Equal("On", Screens.TextOf(vibration));
            Steer(vibration, 1f);
            Assert.False(Profile.GetBool("game.vibration", true));
            Assert.Equal("Off", Screens.TextOf(vibration));
            Screens.Press(RewiredConsts.Action.UI_Cancel);
            Screens.Wait(0.5f);
            Assert.Equal("gameOptionsButton", EventSystem.current.currentSelectedGameObject.name);

            Submit(pause, "OptionsMenu/audioOptionsButton");
            OptionView master = Row(pause, "AudioOptions/masterVolumeView");
            Assert.True(master.transform.Find("Meter").gameObject.activeSelf);
            Assert.False(master.transform.Find("Value").gameObject.activeSelf);
            Assert.Equal(8, master.CurrentValue);
            Steer(master, -1f);
            Assert.Equal(0.7f, Profile.GetFloat("audio.master_volume", 0.8f), 3);
            Assert.Equal(7, CountShown(master));
            Screens.Press(RewiredConsts.Action.UI_Cancel);
            Screens.Wait(0.5f);

            Submit(pause, "OptionsMenu/Back");
            Screens.Wait(0.5f);
            Assert.Equal("Resume", EventSystem.current.currentSelectedGameObject.name);
            Screens.Press(RewiredConsts.Action.UI_Submit);
            Screens.Wait(0.5f);
            Assert.True(pause == null);
            Assert.Equal(1f, Time.timeScale);
            Assert.Empty(EngineLoop.Exceptions);
        }

        /// <summary>
        /// With the companion unlocked, Co-op opens the binding menu, which Cancel closes; a press on a second, free
        /// gamepad makes the second player, who takes over the companion, and the menu closes back to the pause
        /// menu, whose Co-op button now offers single player; pressing it lets the second player go.
        /// </summary>
        [Fact]
        public void CoOpBindsASecondGamepadToTheCompanion()
        {
            Hero hero = Screens.Arena(Arena.Companion());
            ApplicationManager.Instance.CurrentSaveGameData.HasUnlockedCompanion = true;
            Screens.Press(RewiredConsts.Action.Misc_PauseScene);
            PauseMenu pause = Object.FindObjectOfType<PauseMenu>();
            Assert.Equal("coopString", Screens.TextOf(pause.transform.Find("CoOp")));

            Submit(pause, "CoOp");
            Screens.Press(RewiredConsts.Action.UI_Cancel);
            Assert.False(pause.Get<BindSecondPlayerMenu>("bindSecondPlayerMenu").IsShown);
            Assert.Null(Player.Secondary);
            Submit(pause, "CoOp");
            Assert.True(pause.Get<BindSecondPlayerMenu>("bindSecondPlayerMenu").IsShown);
            Assert.False(pause.transform.Find("Resume").GetComponent<UIWidget>().IsShown);
            Rewired.Joystick pad = Rewired.ReInput.controllers.AddJoystick("SecondPad");
            pad.SetButton(0, true);
            Screens.Wait(0.5f);
            Assert.NotNull(Player.Secondary);
            Assert.Same(hero.Companion.gameObject, Player.Secondary.PlayerObject);
            Assert.True(ApplicationManager.Instance.IsCoOpEnabled);
            Assert.False(pause.Get<BindSecondPlayerMenu>("bindSecondPlayerMenu").IsShown);
            Assert.Equal("Resume", EventSystem.current.currentSelectedGameObject.name);
            Assert.Equal("singlePlayerString", Screens.TextOf(pause.transform.Find("CoOp")));

            Submit(pause, "CoOp");
            Assert.Null(Player.Secondary);
            Assert.False(ApplicationManager.Instance.IsCoOpEnabled);
            Assert.Equal("coopString", Screens.TextOf(pause.transform.Find("CoOp")));
            Assert.Empty(EngineLoop.Exceptions);
        }

        /// <summary>
        /// On the video page a new resolution offers to be applied; applying it asks to confirm, and with no answer
        /// the screen goes back to the saved resolution after ten seconds; confirming keeps and saves it.
        /// </summary>
        [Fact]
        public void ANewResolutionIsKeptOnlyWhenConfirmed()
        {
            Screens.Arena();
            Screens.Press(RewiredConsts.Action.Misc_PauseScene);
            PauseMenu pause = Object.FindObjectOfType<PauseMenu>();
            Submit(pause, "Options");
            Submit(pause, "OptionsMenu/videoOptionsButton");
            OptionView resolution = Row(pause, "VideoOptions/Resolution");
            Assert.Equal("1280x720", Screens.TextOf(resolution));

            Steer(resolution, 1f);
            Assert.Equal("1600x900", Screens.TextOf(resolution));
            Assert.True(pause.transform.Find("VideoOptions/ApplyPrompt").GetComponent<ShowableGraphic>().IsShown);
            Screens.Press(RewiredConsts.Action.UI_Submit);
            Assert.Equal(1600, Screen.width);
            Assert.Equal("Yes", EventSystem.current.currentSelectedGameObject.name);
            Screens.Wait(10.5f);
            Assert.Equal(1280, Screen.width);
            Assert.Equal("1280x720", Screens.TextOf(resolution));
            Assert.False(pause.transform.Find("ConfirmResolution").GetComponent<UIWidget>().IsShown);

            Steer(resolution, 1f);
            Screens.Press(RewiredConsts.Action.UI_Submit);
            Screens.Press(RewiredConsts.Action.UI_Submit);
            Screens.Wait(10.5f);
            Assert.Equal(1600, Screen.width);
            Assert.Equal(1, Profile.GetInt("video.resolution", 0));
            Assert.Empty(EngineLoop.Exceptions);
        }

        private static int CountShown(OptionView meter)
        {
            int shown = 0;
            for (int i = 0; i < 10; i++)
            {
                shown += meter.transform.Find("Meter/Tick" + i).GetComponent<ShowableGraphic>().IsShown ? 1 : 0;
            }

            return shown;
        }

        private static OptionView Row(Component menu, string path)
        {
            return menu.transform.Find(path).GetComponent<OptionView>();
        }

        /// <summary>
        /// Selects <paramref name="row"/> and pushes the stick one way and back.
        /// </summary>
        private static void Steer(OptionView row, float direction)
        {
            row.GetComponent<Selectable>().Select();
            Player.Primary.Input.SetAxis(RewiredConsts.Action.UI_Horizontal, direction);
            EngineLoop.RunFrame();
            Player.Primary.Input.SetAxis(RewiredConsts.Action.UI_Horizontal, 0f);
            Screens.Wait(0.5f);
        }

        /// <summary>
        /// Selects the button at <paramref name="path"/> and submits it.
        /// </summary>
        private static void Submit(Component menu, string path)
        {
            menu.transform.Find(path).GetComponent<Selectable>().Select();
            Screens.Press(RewiredConsts.Action.UI_Submit);
            Screens.Wait(0.5f);
        }
    }
}
