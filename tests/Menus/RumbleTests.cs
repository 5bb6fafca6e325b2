using Com.LuisPedroFonseca.ProCamera2D;
using MelbeTiaGames.Host;
using MelbeTiaGames.Tests.Combat;
using UnityEngine;
using Xunit;

namespace MelbeTiaGames.Tests.Menus
{
    /// <summary>
    /// Job 39: rumble: the rumbles started in the world, felt by the player's listener on the hero.
    /// </summary>
    public class RumbleTests : ArenaTest
    {
        /// <summary>
        /// A rumble started at the hero plays for its duration and then ends; one without a duration plays until its
        /// source is destroyed, and the player's listener follows the hero meanwhile.
        /// </summary>
        [Fact]
        public void RumblesPlayForTheirDurationOrUntilStopped()
        {
            Hero hero = Screens.Arena();
            RumbleInfo shake = Objects.Asset<RumbleInfo>("Shake").Set("duration", 0.5f);
            RumbleInfo loop = Objects.Asset<RumbleInfo>("Loop").Set("duration", 0f).Set("radius", 100f);
            shake.RumbleSettings.ForceFeedback = new ForceFeedbackIntensities(1f, 0.5f);
            loop.RumbleSettings.ForceFeedback = new ForceFeedbackIntensities(0.2f, 0.2f);

            RumbleSource first = RumbleManager.Instance.StartRumble(hero.transform.position, shake);
            RumbleSource second = RumbleManager.Instance.StartRumble(hero.transform.position + new Vector3(50f, 0f), loop);
            Assert.Same(hero.transform, Object.FindObjectOfType<RumbleListener>().transform.parent);
            Screens.Wait(0.3f);
            Assert.True(first != null);
            Screens.Wait(0.3f);
            Assert.True(first == null);
            Screens.Wait(2f);
            Assert.True(second != null);
            Object.Destroy(second.gameObject);
            EngineLoop.RunFrame();
            Assert.Empty(Object.FindObjectsOfType<RumbleSource>());
            Assert.Empty(EngineLoop.Exceptions);
        }

        /// <summary>
        /// A rumble's screen shake shakes the camera by its strength at the hero's distance, with its vibrato, while the
        /// profile's screen shake option is on.
        /// </summary>
        [Fact]
        public void RumblesShakeTheCameraWhileScreenShakeIsOn()
        {
            Hero hero = Screens.Arena();
            RumbleInfo quake = Objects.Asset<RumbleInfo>("Quake").Set("duration", 0f).Set("radius", 100f);
            quake.RumbleSettings.ScreenShake = new ScreenShakeIntensities(new Vector2(2f, 4f), 3);
            RumbleManager.Instance.StartRumble(hero.transform.position + new Vector3(50f, 0f), quake);
            EngineLoop.RunFrame();
            ProCamera2DShake shake = ProCamera2DShake.Instance;
            Assert.Equal((new Vector2(1f, 2f), 3), (shake.Get<Vector2>("strength"), shake.Get<int>("vibrato")));
            Assert.True(shake.Get<float>("timeLeft") > 0f);

            Player.Primary.User.Profile.SetBool("game.screen_shake", false);
            EngineLoop.RunFrames(2);
            Assert.Equal(0f, shake.Get<float>("timeLeft"));
            Assert.Empty(EngineLoop.Exceptions);
        }
    }
}
