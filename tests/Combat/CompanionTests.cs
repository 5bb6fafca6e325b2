using MelbeTiaGames.Host;
using Rewired;
using UnityEngine;
using Xunit;

namespace MelbeTiaGames.Tests.Combat
{
    /// <summary>
    /// Job 19: the companion.
    /// </summary>
    public class CompanionTests : EngineTest
    {
        /// <summary>
        /// The arena spawns the companion with the hero; its AI brain follows the hero. A second player's pad
        /// takes it over (co-op): its brain becomes the human one and the stick drives it; released, the AI
        /// brain comes back.
        /// </summary>
        [Fact]
        public void CompanionFollowsTheHeroUntilASecondPlayerTakesIt()
        {
            GameLevelManager level = Arena.Level(Arena.Hero(), Arena.Companion());
            Hero hero = level.LastSpawnedHero;
            Companion companion = hero.Companion;
            Assert.Same(hero, companion.Hero);
            Assert.IsType<BrainAICompanion>(companion.Brain);

            hero.SnapTo2D(new TopDown2DVector(new Vector2(400f, 135f), 0f));
            EngineLoop.RunFrames(10);
            Assert.True(companion.WantsTo.MoveThrottle > 0f, "follows");
            Assert.True(companion.WantsTo.MoveDirection.x > 0.5f, "towards the hero: " + companion.WantsTo.MoveDirection);

            Joystick pad = ReInput.controllers.AddJoystick("SecondPad");
            pad.SetButton(0, true);
            Player second = Player.CreateIfButtonPressed();
            Assert.Equal(1, second.Index);
            companion.ObeyNewPlayer(second);
            Assert.IsType<BrainHumanCompanion>(companion.Brain);
            second.Input.SetButton(RewiredConsts.Action.BeepHorn, true, pad);
            second.Input.SetAxis(RewiredConsts.Action.FighterMoveY, -1f);
            EngineLoop.RunFrames(5);
            Assert.Equal(Vector2.down, companion.WantsTo.MoveDirection);
            Assert.Equal(1f, companion.WantsTo.MoveThrottle);

            companion.ObeyNewPlayer(null);
            EngineLoop.RunFrames(2);
            Assert.IsType<BrainAICompanion>(companion.Brain);
            Assert.True(companion.IsAIControlled);
            Assert.Empty(EngineLoop.Exceptions);
        }
    }
}
