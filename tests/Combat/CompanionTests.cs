/*
 * Drives the companion through the arena test harness. One test checks that a second player's pad
 * swaps the companion's AI brain for a human one, and that releasing it brings the AI back. The
 * other steps the sparklight training cinematic frame by frame, reading a save-game flag set by
 * its tip's talk event to see when the tip was shouted. Both end by checking that the engine loop
 * logged no exceptions.
 */
using MelbeTiaGames.Host;
using MelbeTiaGames.Tools.SaveGame;
using Rewired;
using UnityEngine;
using Xunit;

namespace MelbeTiaGames.Tests.Combat
{
    /// <summary>
    /// Job 19: the companion.
    /// </summary>
    public class CompanionTests : ArenaTest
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

            // Moving the hero away gives the AI brain something to follow; after 10 frames the
            // companion's wish must point mostly along +x.
            hero.SnapTo2D(new TopDown2DVector(new Vector2(400f, 135f), 0f));
            EngineLoop.RunFrames(10);
            Assert.True(companion.WantsTo.MoveThrottle > 0f, "follows");
            Assert.True(companion.WantsTo.MoveDirection.x > 0.5f, "towards the hero: " + companion.WantsTo.MoveDirection);

            Joystick pad = ReInput.controllers.AddJoystick("SecondPad");
            // Holding button 0 on the new pad is what lets CreateIfButtonPressed make a player,
            // and the one it creates is expected at index 1.
            pad.SetButton(0, true);
            Player second = Player.CreateIfButtonPressed();
            Assert.Equal(1, second.Index);
            companion.ObeyNewPlayer(second);
            Assert.IsType<BrainHumanCompanion>(companion.Brain);
            second.Input.SetButton(RewiredConsts.Action.BeepHorn, true, pad);
            // A Y axis of -1 must come out as Vector2.down at full throttle, showing that the
            // human brain, not the AI, now fills WantsTo.
            second.Input.SetAxis(RewiredConsts.Action.FighterMoveY, -1f);
            EngineLoop.RunFrames(5);
            Assert.Equal(Vector2.down, companion.WantsTo.MoveDirection);
            Assert.Equal(1f, companion.WantsTo.MoveThrottle);

            // Passing null releases the companion; two frames are enough for the AI brain to
            // return.
            companion.ObeyNewPlayer(null);
            EngineLoop.RunFrames(2);
            Assert.IsType<BrainAICompanion>(companion.Brain);
            Assert.True(companion.IsAIControlled);
            Assert.Empty(EngineLoop.Exceptions);
        }

        /// <summary>
        /// The sparklight training cinematic has the companion shout its tip every 30 seconds while none of the
        /// three lanterns is lit; once one is, the tips stop.
        /// </summary>
        [Fact]
        public void SparklightTrainingRepeatsItsTipUntilALanternIsLit()
        {
            // Each frame advances half a second, so 50 frames are 25 s, still short of the
            // 30-second tip, and 20 more reach 35 s, past it.
            EngineLoop.FrameDeltaTime = 0.5f;
            SaveGameKey tipShouted = SaveGameKey.Create("TipShouted");
            SpeechDialogueNode tip = Objects.Asset<SpeechDialogueNode>("SparklightTip").Set("stringToSpeak", Objects.Asset<GameStringInfo>("TipText"));
            // The tip's talk event sets tipShouted, so the save-game flag is how the test sees a
            // shout.
            tip.TalkEvents.Add(Objects.Asset<SetSaveGameBoolTalkEvent>("MarkTip").Set("saveGameKey", tipShouted));
            OnOffSwitch[] lanterns = new OnOffSwitch[3];
            CompanionSparklightTrainingCinematic training = null;
            Arena.Level(Arena.Hero(), Arena.Companion(), room =>
            {
                for (int i = 0; i < lanterns.Length; i++)
                {
                    lanterns[i] = new GameObject("Lantern" + i, typeof(Node)).AddComponent<OnOffSwitch>();
                }

                training = new GameObject("SparklightTraining").AddComponent<CompanionSparklightTrainingCinematic>()
                    .Set("sparklightShoutNode", tip).Set("lanternA", lanterns[0]).Set("lanternB", lanterns[1]).Set("lanternC", lanterns[2]);
            });
            SaveGameData save = ApplicationManager.Instance.CurrentSaveGameData;
            training.WaitForTipIfNeeded();

            EngineLoop.RunFrames(50);
            Assert.False(save.GenericProgression.GetBool(tipShouted, false));
            EngineLoop.RunFrames(20);
            Assert.True(save.GenericProgression.GetBool(tipShouted, false));

            // Clearing the flag makes any later shout visible; with lantern B lit, 70 more frames
            // (35 s) must pass without one.
            save.GenericProgression.SetBool(tipShouted, false);
            lanterns[1].SendMsg(new OnOffSwitch.Messages.TurnOn());
            EngineLoop.RunFrames(70);
            Assert.True(lanterns[1].IsOn);
            Assert.False(save.GenericProgression.GetBool(tipShouted, false));
            Assert.Empty(EngineLoop.Exceptions);
        }
    }
}
