/*
 * Drives the pause menu and the game over flow in an arena through simulated input, and checks
 * what the dialogs show and what they leave behind. The first test opens the pause menu and moves
 * through a co-op message and a quit confirmation using Submit and Selected. It uses Held to probe
 * whether gameplay actions still register while a dialog waits. The second test puts the game over
 * prefab built by GameOverPrefab into the level manager, kills the hero and waits for the level to
 * reload. Both tests end by checking that the engine loop recorded no exceptions.
 */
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
    /// Job 37: in-game dialogs: the system message dialog the pause menu asks through, the game over dialog.
    /// </summary>
    public class DialogTests : ArenaTest
    {
        /// <summary>
        /// Co-op before the companion joins tells so in a message closed with OK; quitting asks first: while asked,
        /// the pause menu's buttons take no input and the game's actions are off; Cancel takes the cancel choice and
        /// returns to the menu's Quit button, the confirm choice loads the title screen.
        /// </summary>
        [Fact]
        public void SystemMessagesTellAndAskWhileTheMenuBehindWaits()
        {
            Screens.Arena();
            // The pause action is added to the input mapping first, so the press on the next line
            // has a mapped action to fire and can open the pause menu.
            Rewired.ReInput.mapping.AddAction(RewiredConsts.Action.Misc_PauseScene, "Pause", 0);
            Screens.Press(RewiredConsts.Action.Misc_PauseScene);
            PauseMenu pause = Object.FindObjectOfType<PauseMenu>();

            Submit(pause, "CoOp");
            SystemMessageDialog message = Object.FindObjectOfType<SystemMessageDialog>();
            Assert.Equal("coOpLockedTitle", Screens.TextOf(message.transform.Find("Title")));
            Assert.Equal("OK", Screens.TextOf(Selected().transform));
            // The Quit button's interactable flag is checked as the sign that the menu behind the
            // message takes no input while the message is up.
            Assert.False(pause.transform.Find("Quit").GetComponent<Selectable>().interactable);
            Screens.Press(RewiredConsts.Action.UI_Submit);
            // The half-second wait lets the dialog finish closing. The null comparison relies on
            // Unity's overloaded equality, which is true for a destroyed object, so it confirms
            // that the message was destroyed and not only hidden.
            Screens.Wait(0.5f);
            Assert.True(message == null);
            Assert.True(pause.transform.Find("Quit").GetComponent<Selectable>().interactable);

            Submit(pause, "Quit");
            message = Object.FindObjectOfType<SystemMessageDialog>();
            Assert.Equal("quitConfirmDescription", Screens.TextOf(message.transform.Find("Description")));
            // The cancel button, not the confirm button, is selected when the question opens, so a
            // bare Submit here would cancel.
            Assert.Equal("quitCancelButtonLabel", Screens.TextOf(Selected().transform));
            // Held reports false because the game's actions are switched off while the quit
            // question waits.
            Assert.False(Held(RewiredConsts.Action.Misc_PauseScene));
            Screens.Press(RewiredConsts.Action.Menu_Cancel);
            Screens.Wait(0.5f);
            Assert.Equal("Quit", Selected().name);
            // Cancel must return focus to Quit without tearing down the pause menu, and it must
            // switch the actions back on.
            Assert.True(pause != null);
            Assert.True(Held(RewiredConsts.Action.Misc_PauseScene));

            StartScenes.Register();
            Submit(pause, "Quit");
            // The confirm choice is reached by going from the selected cancel button to its parent
            // and selecting the sibling named ButtonB.
            Selected().transform.parent.Find("ButtonB").GetComponent<Selectable>().Select();
            Screens.Press(RewiredConsts.Action.UI_Submit);
            RunUntil(() => SceneManager.GetSceneByName("Title").isLoaded);
            // Leaving the paused menu for the title screen must leave the time scale back at 1.
            Assert.Equal(1f, Time.timeScale);
            Assert.Empty(EngineLoop.Exceptions);
        }

        /// <summary>
        /// When the hero dies the level shows the game over dialog, which pauses the game while the crane comes
        /// down for the hero and carries them off, then reloads the level (not a production level) with the hero's
        /// health restored and time running.
        /// </summary>
        [Fact]
        public void GameOverCarriesTheHeroOffAndReloadsTheLevel()
        {
            Hero hero = Screens.Arena(null, Arena.Hero(prefab => prefab.Set("landingFXPrefab", Arena.Fx("LandingFX"))));
            // The level's game over dialog prefab is replaced before the hero dies, so the dialog
            // that appears has exactly the children built by GameOverPrefab.
            LevelManager.Instance.Set("gameOverUIDialogPrefab", GameOverPrefab());
            StartScenes.Register();
            // Twenty points of damage is more than the 10 health points the save later holds, so
            // this single hit kills the hero.
            hero.HealthUser.Health.TakeDamage(new Damage(Arena.Damage(20f), hero.Root.TopDownPosition));
            RunUntil(() => Object.FindObjectOfType<GameOver>() != null);
            GameOver gameOver = Object.FindObjectOfType<GameOver>();
            Assert.True(TimeManager.Instance.IsPaused);
            // During the crane sequence the sky is shown and the black background is not. The
            // crane image is checked only after the hero object has gone inactive, that is, once
            // it has been carried off.
            Assert.False(gameOver.transform.Find("Black").gameObject.activeSelf);
            Assert.True(gameOver.transform.Find("Crane/Sky").gameObject.activeSelf);
            RunUntil(() => !hero.gameObject.activeSelf);
            Assert.True(gameOver.transform.Find("Crane/Crane").gameObject.activeSelf);

            // The null check covers the moment when no level manager exists during the reload. A
            // running manager whose last spawned hero differs from the dead one shows that the
            // level was actually rebuilt.
            RunUntil(() => LevelManager.Instance != null && LevelManager.Instance.HasStartedRunning && ((GameLevelManager)LevelManager.Instance).LastSpawnedHero != hero);
            // Saved health back at 10 means the hero's health was restored, not carried over at
            // zero.
            Assert.Equal(10, ApplicationManager.Instance.CurrentSaveGameData.SavedHealthPoints.Current);
            Assert.False(TimeManager.Instance.IsPaused);
            Assert.Empty(EngineLoop.Exceptions);
        }

        /// <summary>
        /// Builds a game over dialog carrying only the objects its GameOver component and its crane
        /// and founders sequences are given: images, a spotlight prefab, sound effect assets and
        /// two buttons. It returns the UIDialog component because the level manager's field holds
        /// that type.
        /// </summary>
        private static UIDialog GameOverPrefab()
        {
            return Objects.Prefab(
                "GameOver",
                go =>
                {
                    go.AddComponent<Canvas>();
                    GameObject crane = MenuPrefabs.UI(go, "Crane");
                    GameObject founders = MenuPrefabs.UI(go, "Founders");
                    go.AddComponent<GameOver>()
                        .Set("blackBackground", MenuPrefabs.Image(go, "Black"))
                        .Set("whiteForeground", MenuPrefabs.Image(go, "White"))
                        .Set("craneSequence", crane.AddComponent<GameOverSequenceCrane>()
                            .Set("gameOverSpotlightPrefab", Objects.Prefab("Spotlight", spotlight => spotlight.AddComponent<SpriteRenderer>()))
                            .Set("skyBackground", MenuPrefabs.Image(crane, "Sky"))
                            .Set("heroCorpse", MenuPrefabs.Image(crane, "Corpse"))
                            .Set("crane", MenuPrefabs.Image(crane, "Crane"))
                            .Set("clouds", MenuPrefabs.UI(crane, "Clouds").transform)
                            .Set("spotlightOnSFX", Objects.Asset<SoundEffect>("SpotlightOn"))
                            .Set("craneLowerSFX", Objects.Asset<SoundEffect>("CraneLower"))
                            .Set("craneCloseSFX", Objects.Asset<SoundEffect>("CraneClose"))
                            .Set("craneRiseSFX", Objects.Asset<SoundEffect>("CraneRise")))
                        .Set("foundersSequence", founders.AddComponent<GameOverSequenceFounders>()
                            .Set("retryButton", MenuPrefabs.Button(founders, "Retry"))
                            .Set("quitButton", MenuPrefabs.Button(founders, "Quit")));
                }).GetComponent<UIDialog>();
        }

        /// <summary>
        /// Presses the action on the primary player, reads it back and releases it. The result is
        /// true only if the action currently accepts input, and the button is never left held
        /// afterwards.
        /// </summary>
        private static bool Held(int action)
        {
            Player.Primary.Input.SetButton(action, true);
            bool held = Player.Primary.Input.GetButton(action);
            Player.Primary.Input.SetButton(action, false);
            return held;
        }

        /// <summary>
        /// Returns the event system's current selection, which is null when nothing is selected.
        /// </summary>
        private static GameObject Selected()
        {
            return EventSystem.current.currentSelectedGameObject;
        }

        /// <summary>
        /// Selects the child found at path and submits it, then waits half a second for the
        /// resulting dialog transition. A path with no matching child makes Find return null, and
        /// the call then fails.
        /// </summary>
        private static void Submit(Component menu, string path)
        {
            menu.transform.Find(path).GetComponent<Selectable>().Select();
            Screens.Press(RewiredConsts.Action.UI_Submit);
            Screens.Wait(0.5f);
        }
    }
}
