/*
 * Checks that achievements and stats earned in play are recorded for the primary player's user, on
 * the game set up by the economy base's Start. Each test calls Start before touching the
 * inventory, save or app, because those properties read singletons that only exist once the
 * Singletons scene and the Town level are loaded. The first test drives input, currency and
 * rewards, then checks the platform stats, the awarded set and the record file, and finally
 * presses R, after which the key achievement and its stat read as cleared. The other two tests
 * check furnace completion and beat drops.
 */
using System.IO;
using MelbeTiaGames.Host;
using Rewired;
using UnityEngine;
using Xunit;

namespace MelbeTiaGames.Tests.Economy
{
    public class AchievementTests : EconomyTest
    {
        /// <summary>
        /// The JSON file in the persistent data folder; the first test expects it to contain the
        /// name of every achievement awarded.
        /// </summary>
        private static string RecordFile
        {
            get { return Path.Combine(Application.persistentDataPath, "UserAchievements.json"); }
        }

        [Fact]
        public void AchievementsAndStatsAreRecordedForTheUser()
        {
            // Added before Start, so the joystick is already connected when Start creates the
            // primary player.
            Joystick pad = ReInput.controllers.AddJoystick("Pad");
            this.Start();
            var pressed = Objects.Asset<UserAchievement>("KeyPressed");
            var presses = Objects.Asset<UserStat>("KeysPressed");
            new GameObject("AchievementTester").AddComponent<AchievementTester>().Set("keyPressedAchievement", pressed).Set("keysPressed", presses);

            // Three presses, two of button 1 and one of button 2, are expected below to leave the
            // stat at 2.
            Press(pad, 1);
            Press(pad, 1);
            Press(pad, 2);
            this.Inventory.AddCurrencyAmount(new CurrencyAmount(this.Scrap, 300));
            this.Inventory.AddCurrencyAmount(new CurrencyAmount(this.Shiny, 300));
            // 300 scrap is not yet a lot, and the 300 shiny pieces do not count towards it; the
            // next 200 bring the run's scrap to 500, which the checks below expect to award the
            // achievement.
            Assert.False(this.Achievements.HasAwarded(this.LotOfScrapAchievement));
            this.Inventory.AddCurrencyAmount(new CurrencyAmount(this.Scrap, 200));
            this.Inventory.AddReward(this.Gun);
            // The crossbow alone does not complete invent-all; the gold card added next is
            // expected to complete it and also award its own achievement.
            Assert.False(this.Achievements.HasAwarded(this.InventAllAchievement));
            this.Inventory.AddReward(this.GoldCard);

            Assert.Equal(2, PlatformUserService.GetStat(presses.name));
            // The sparklite stat reads 500, the scrap total alone, so the 300 shiny pieces are not
            // counted in it.
            Assert.Equal(500, PlatformUserService.GetStat(this.SparkliteStat.name));
            Assert.Equal(500, this.Save.ScrapAcquiredThisRun);
            foreach (UserAchievement achievement in new[] { pressed, this.LotOfScrapAchievement, this.GoldCardAchievement, this.InventAllAchievement })
            {
                Assert.True(this.Achievements.HasAwarded(achievement), achievement.name);
                Assert.Contains(achievement.name, File.ReadAllText(RecordFile));
            }

            // Holding R for one frame is expected to reset the key achievement and set its stat
            // back to 0.
            Input.SetKey(KeyCode.R, true);
            EngineLoop.RunFrame();
            Assert.False(this.Achievements.HasAwarded(pressed));
            Assert.Equal(0, PlatformUserService.GetStat(presses.name));
            Assert.Empty(EngineLoop.Exceptions);
        }

        [Fact]
        public void AllFurnacesAchievementNeedsEveryDistinctFurnace()
        {
            var allFurnaces = Objects.Asset<UserAchievement>("AllFurnaces");
            this.Start();
            // Set after Start, on the running app's global achievement data.
            this.App.GlobalAchievementData.Set("completeAllFurnacesAchievement", allFurnaces);
            int furnaces = this.Save.FurnaceLayouts.GetNumLayouts();

            // Marks every furnace but the last one, each twice: the repeat must not count as
            // another furnace. With 4 layouts, furnaces 0 to 2 are marked six times and the
            // achievement is still not awarded.
            for (int i = 0; i < furnaces - 1; i++)
            {
                this.Save.SetFurnaceCompleted(i);
                this.Save.SetFurnaceCompleted(i);
            }

            Assert.False(this.Achievements.HasAwarded(allFurnaces));
            // The death resets the run, and furnace 0 reads as not completed this run afterwards,
            // yet completing the last furnace still awards the achievement. Furnaces completed
            // before the death therefore still count towards it.
            this.Save.ResetForPlayerDeath();
            this.Save.SetFurnaceCompleted(furnaces - 1);
            Assert.True(this.Achievements.HasAwarded(allFurnaces));
            Assert.False(this.Save.IsFurnaceCompletedThisRun(0));
        }

        /// <summary>
        /// Each beat found awards finding one, half of them found and all of them found award the others; the earn-all
        /// achievement comes once every achievement qualifying for it has been awarded.
        /// </summary>
        [Fact]
        public void BeatsFoundAndEveryQualifyingAchievementAward()
        {
            this.Start();
            BeatsAchievementData beats = this.App.GlobalAchievementData.BeatsAchievementData;
            var earnAll = Objects.Asset<UserAchievement>("EarnAll");
            this.App.GlobalAchievementData.Set("earnAllAchievementData", new EarnAllAchievementData().Set("earnAllAchievement", earnAll).Set("qualifyingAchievements", new[] { beats.FindAllBeatsAchievement, this.GoldCardAchievement }));
            // The number of beats listed in the save's beats table; beat IDs run from 1 to this
            // count.
            int count = this.Save.MetaLootTable.BeatsTable.Get<System.Collections.IList>("beats").Count;
            for (int id = 1; id <= count; id++)
            {
                // Each drop uses a new dropper with its own beat ID. DropLoot is called with null
                // as its argument.
                var dropper = new GameObject("Beat", typeof(Node)).AddComponent<LootDropper>();
                dropper.BeatID = id;
                dropper.DropLoot(null);
                // With 5 beats, finding one is awarded from ID 1, finding half from ID 3 (3 × 2 ≥
                // 5), and finding all only at ID 5.
                Assert.Equal((true, id * 2 >= count, id == count), (this.Achievements.HasAwarded(beats.FindBeatInWorldAchievement), this.Achievements.HasAwarded(beats.FindHalfBeatsAchievement), this.Achievements.HasAwarded(beats.FindAllBeatsAchievement)));
            }

            // Finding all beats is only one of the two qualifying achievements; the gold card is
            // still missing.
            Assert.False(this.Achievements.HasAwarded(earnAll));
            this.Inventory.AddReward(this.GoldCard);
            Assert.True(this.Achievements.HasAwarded(earnAll));
            Assert.Empty(EngineLoop.Exceptions);
        }

        /// <summary>
        /// Holds the button for one frame and releases it for the next, so each call is seen as one
        /// separate press.
        /// </summary>
        private static void Press(Joystick pad, int button)
        {
            pad.SetButton(button, true);
            EngineLoop.RunFrame();
            pad.SetButton(button, false);
            EngineLoop.RunFrame();
        }
    }
}
