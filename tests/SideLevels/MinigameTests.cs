using System.Collections.Generic;
using System.Linq;
using MelbeTiaGames.Host;
using MelbeTiaGames.Tests.Combat;
using MelbeTiaGames.Tools;
using UnityEngine;
using Xunit;

namespace MelbeTiaGames.Tests.SideLevels
{
    /// <summary>
    /// Job 8: side dungeons, the minigame level and its Monty's Haul encounter.
    /// </summary>
    public class MinigameTests : SideLevelTest<MinigameLevelManager>
    {
        private readonly MusicTrack music = Objects.Asset<MusicTrack>("MontysHaulMusic");
        private readonly Reward crewCard = Objects.Asset<Gear>("CrewCard");
        private CinematicEncounter intro;
        private GameObject shout;
        private GameObject crowd;

        /// <summary>
        /// A minigame loaded for variant 1 starts the hero at the door into the intro room. The first time, the
        /// intro encounter begins there in the dark; once the crew card has been seen, the intro is skipped and
        /// gone, the lights are on, Monty's music plays and his shout trigger is on.
        /// </summary>
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void MinigameSkipsItsIntroOnceTheCrewCardHasBeenSeen(bool seen)
        {
            this.LoadMinigame(1, seen, room => { });

            Assert.Same(this.Rooms[1], this.Level.StartingRoom);
            Assert.Equal(seen, this.intro == null);
            Assert.Equal(seen, this.shout.activeSelf);
            Assert.Equal(!seen, this.crowd.activeSelf);
            Assert.Equal(seen, MusicManager.Instance.IsPlayingTrack(this.music));
            if (!seen)
            {
                Assert.True(this.intro.IsStarted);
            }

            Assert.Empty(EngineLoop.Exceptions);
        }

        /// <summary>
        /// Monty's Haul in the first room: entering begins it, counting the play and marking it in progress, and
        /// the pickers come on. The hero picks a chest (as the picker's dialogue does), Monty opens an empty chest
        /// that was not picked, and the hero opens the picked one: the jackpot's wins, the other loses; either
        /// way the game is over for this run and Monty's music plays.
        /// </summary>
        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void MontysHaulIsWonByOpeningThePickedChestWhenItHoldsTheJackpot(bool jackpot)
        {
            LootInfo jackpotLoot = Objects.Asset<LootInfo>("Jackpot");
            SaveGameKey inProgress = SaveGameKey.Create("MontyInProgress");
            SaveGameKey playedThisRun = SaveGameKey.Create("MontyPlayedThisRun");
            SaveGameKey timesPlayed = SaveGameKey.Create("MontyTimesPlayed");
            GameObject chestPrefab = MineTests.ChestPrefab();
            List<TreasureChest> chests = new List<TreasureChest>();
            List<TalkInteractable> pickers = new List<TalkInteractable>();
            MontysHaulEncounter encounter = null;
            this.LoadMinigame(0, false, room =>
            {
                for (int i = 0; i < 3; i++)
                {
                    TreasureChest chest = Object.Instantiate(chestPrefab, room.transform).GetComponent<TreasureChest>();
                    chest.GetComponent<Interactable>().Set("interactTrigger", Objects.Add<CircleCollider2D>(chest.gameObject, "InteractTrigger"));
                    chests.Add(chest);
                    GameObject picker = Objects.Child(room.gameObject, "Picker" + i);
                    pickers.Add(picker.AddComponent<TalkInteractable>().Set("interactTrigger", Objects.Add<CircleCollider2D>(picker, "InteractTrigger")));
                }

                encounter = room.gameObject.AddComponent<MontysHaulEncounter>()
                    .Set("gameInProgressKey", inProgress)
                    .Set("playedThisRunKey", playedThisRun)
                    .Set("totalNumTimesPlayedKey", timesPlayed)
                    .Set("chestPicksToControl", pickers)
                    .Set("chestsToControl", chests)
                    .Set("pickOneJackpotLoot", jackpotLoot);
            });
            RunUntil(() => encounter.IsStarted, 10);
            Assert.Equal(1, Save.GenericProgression.GetInt(timesPlayed, 0));
            Assert.True(Save.TempNPCTalkProgression.GetBool(inProgress));
            Assert.True(pickers.All(p => p.InteractTrigger.enabled));
            Assert.False(chests.Any(c => c.GetComponent<Interactable>().InteractTrigger.enabled));

            int winner = chests.FindIndex(c => c.Loot == jackpotLoot);
            Assert.Single(chests, c => c.Loot != null);
            int pick = jackpot ? winner : (winner + 1) % 3;
            encounter.SetFirstChestSelected(pick);
            Assert.False(pickers.Any(p => p.InteractTrigger.enabled));
            encounter.OpenAnUnpickedEmptyChest();
            encounter.OpenAnUnpickedEmptyChest();
            EngineLoop.RunFrame();
            TreasureChest goat = Assert.Single(chests, c => c.IsOpen);
            Assert.NotEqual(pick, chests.IndexOf(goat));
            Assert.Null(goat.Loot);
            Assert.False(encounter.IsCompleted);

            this.Level.LastSpawnedHero.GetComponent<InteractableUser>().StartUsingInteractableWhenAble(chests[pick].GetComponent<Interactable>());
            RunUntil(() => encounter.IsCompleted, 30);
            Assert.Equal(jackpot, encounter.IsSuccess);
            Assert.True(Save.TempNPCTalkProgression.GetBool(playedThisRun));
            Assert.False(Save.TempNPCTalkProgression.GetBool(inProgress));
            Assert.True(MusicManager.Instance.IsPlayingTrack(this.music));
            Assert.Empty(EngineLoop.Exceptions);
        }

        /// <summary>
        /// Loads the minigame for <paramref name="variant"/>: room 0 (furnished by <paramref name="furnish"/>) and
        /// the intro room 1 with a door each, the intro encounter playing Monty's intro cinematic in room 1.
        /// </summary>
        private void LoadMinigame(int variant, bool seen, System.Action<Room> furnish)
        {
            this.Load("Minigame", variant, 2, minigame =>
            {
                if (seen)
                {
                    Save.SetRewardSeen(this.crewCard, true);
                }

                Room introRoom = this.Rooms[1];
                this.crowd = Objects.Child(introRoom.gameObject, "Crowd");
                this.shout = Objects.Child(introRoom.gameObject, "ShoutTrigger", typeof(Trigger));
                this.shout.SetActive(false);
                GameObject monty = Objects.Child(introRoom.gameObject, "Monty", typeof(Node), typeof(Talker));
                MontysHaulIntroCinematic cinematic = Objects.Add<MontysHaulIntroCinematic>(introRoom.gameObject, "IntroCinematic")
                    .Set("montysHaulMusic", this.music)
                    .Set("roomWithLights", introRoom)
                    .Set("montyCameraTarget", monty.transform)
                    .Set("monty", monty.GetComponent<Talker>())
                    .Set("crowdCutoutOverlayLeft", this.crowd)
                    .Set("crowdCutoutOverlayRight", this.crowd);
                this.intro = introRoom.gameObject.AddComponent<CinematicEncounter>();
                this.intro.CinematicOnBegin = cinematic;
                furnish(this.Rooms[0]);
                minigame.Set("defaultHeroStartLocation", GameLevelManager.StartLocation.Door)
                    .SetItems("doorsForVariants", Door(this.Rooms[0], "Door"), Door(introRoom, "Door"))
                    .Set("montysHaulMusic", this.music)
                    .Set("introEncounter", this.intro)
                    .Set("shoutTrigger", this.shout.GetComponent<Trigger>())
                    .Set("crewCard", this.crewCard);
            });
        }
    }
}
