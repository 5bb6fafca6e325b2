/*
 * Follows quests through dialogue and the save. Dialogue nodes accept and complete quests, and a
 * quest line completes the first open quest in its list. Rewards, achievements and town flags
 * follow completion, and progress survives saving and a library that no longer knows a quest.
 * Quest assets are built as fields and added to the quest library in the constructor, so each test
 * sees them before Start. The tests then drive talk events directly or through an NPC and read
 * progress back from the save.
 */
using System.Collections.Generic;
using MelbeTiaGames.Host;
using MelbeTiaGames.Tools.SaveGame;
using Xunit;
using Status = QuestInstance.QuestStatus;

namespace MelbeTiaGames.Tests.Economy
{
    public class QuestTests : EconomyTest
    {
        private readonly UserAchievement racerAchievement = Objects.Asset<UserAchievement>("RacerAchievement");
        private readonly RacerQuest racer = Objects.Asset<RacerQuest>("RacerQuest");
        private readonly TwinExplorersQuest twins = Objects.Asset<TwinExplorersQuest>("TwinsQuest").Set("isRepeatable", true);
        private readonly BioLabQuest bioLab = Objects.Asset<BioLabQuest>("BioLabQuest");

        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets fresh quest assets wired
        /// with rewards and added to the library.
        /// </summary>
        public QuestTests()
        {
            this.racer.Set("reward", this.Bomb).Set("completionAchievement", this.racerAchievement);
            this.twins.Set("reward", this.Cog);
            this.Quests.AddRange(new Quest[] { this.racer, this.twins, this.bioLab });
        }

        [Fact]
        public void QuestCompletedInDialogueGivesItsRewardAndStaysCompletedInTheSave()
        {
            this.Start();
            var accept = Objects.Asset<SpeechDialogueNode>("WantToRace").Set("stringToSpeak", Objects.Asset<GameStringInfo>("WantToRace"));
            accept.AddTalkEvent(Objects.Asset<SetQuestProgressTalkEvent>("AcceptRace").Set("quest", this.racer));
            var complete = Objects.Asset<CompleteQuestNode>("FinishRace").Set("questToComplete", this.racer);
            // The NPC's dialogue branches on the quest: not in progress leads to accepting the
            // race, and in progress leads to completing it.
            var started = Objects.Asset<QuestStatusDecisionNode>("RaceStarted?").Set("quest", this.racer).Set("statusToCheckFor", Status.InProgress).Set("trueNode", complete).Set("falseNode", accept);
            var racerNpc = UnityEngine.Object.Instantiate(Objects.Prefab("Racer", go => go.AddComponent<TalkInteractable>().Set("rootDialogueNode", started))).GetComponent<TalkInteractable>();
            UnityEngine.EngineLoop.RunFrame();

            // The first talk takes the false branch and starts the quest; the second completes it.
            this.TalkTo(racerNpc);
            Assert.Equal(Status.InProgress, this.Save.GetQuestProgress(this.racer));
            Assert.Equal(new Quest[] { this.racer }, this.Save.ActiveQuests);
            Assert.Empty(this.Inventory.Widgets);
            this.TalkTo(racerNpc);

            Assert.Equal(Status.Completed, this.Save.GetQuestProgress(this.racer));
            Assert.True(this.Save.IsQuestComplete(this.racer));
            Assert.True(this.Save.JetpackRacerIsUnlocked);
            // The racer's Bomb reward arrives as one widget with 3 charges, and completion awards
            // the racer achievement.
            Assert.Equal(3, this.Inventory.Widgets[0].NumCharges);
            Assert.True(this.Achievements.HasAwarded(this.racerAchievement));
            // A completed quest is not in progress, so a third talk accepts the race again.
            this.TalkTo(racerNpc);
            Assert.Equal(Status.InProgress, this.Save.GetQuestProgress(this.racer));

            // The quest is marked completed again so the reloaded save can be checked.
            this.Save.SetQuestProgress(this.racer, Status.Completed);
            SaveGameManager.Instance.SaveCurrentGame();
            SaveGameManager.Instance.UnloadGame(0);
            // After unloading, the completed progress is read back and the quest is no longer
            // active.
            Assert.Equal(Status.Completed, this.Save.GetQuestProgress(this.racer));
            Assert.Empty(this.Save.ActiveQuests);
            Assert.Empty(UnityEngine.EngineLoop.Exceptions);
        }

        [Fact]
        public void QuestLineCompletesItsFirstOpenQuestAndRepeatableQuestsReopen()
        {
            this.Start();
            var questLine = Objects.Asset<CompleteOneQuestInQuestLine>("QuestLine").Set("possibleQuests", new List<Quest> { this.racer, this.twins, this.bioLab });
            // The racer is already completed, so the line skips it and completes the twins first.
            this.Save.SetQuestProgress(this.racer, Status.Completed);
            this.Save.SetQuestProgress(this.twins, Status.ActiveNotStarted);
            this.Save.SetQuestProgress(this.bioLab, Status.InProgress);

            Talk(questLine);
            // Twins is repeatable, so completing it gives its Cog and town flag and sets it back
            // to Inactive rather than Completed. bioLab is left in progress.
            Assert.Equal(Status.Inactive, this.Save.GetQuestProgress(this.twins));
            Assert.Equal(Status.InProgress, this.Save.GetQuestProgress(this.bioLab));
            Assert.True(this.Save.TwinEvacueesAreInTown);
            Assert.True(this.Inventory.HasReward(this.Cog));
            Assert.False(this.Save.JetpackRacerIsUnlocked);

            // The second talk completes bioLab. On the third, no quest is open, Inactive included,
            // so no second Cog arrives.
            Talk(questLine);
            Assert.Equal(Status.Completed, this.Save.GetQuestProgress(this.bioLab));
            Talk(questLine);
            Assert.Single(this.Inventory.Parts);

            // A completion node with no quest set is also spoken here.
            Talk(Objects.Asset<CompleteQuestNode>("NoQuest"));
            // After player deaths the twins are no longer in town.
            this.Save.ResetForPlayerDeath();
            this.Save.ResetForPlayerDeath();
            Assert.False(this.Save.TwinEvacueesAreInTown);
        }

        [Fact]
        public void QuestsMissingFromTheLibraryLoadAsUnknown()
        {
            this.Start();
            this.Save.SetQuestProgress(this.bioLab, Status.Completed);
            this.Save.SetQuestProgress(this.racer, Status.InProgress);
            SaveGameManager.Instance.SaveCurrentGame();
            SaveGameManager.Instance.UnloadGame(0);
            // The quest is removed from the library only after saving, so the slot still holds its
            // completed progress.
            this.Quests.Remove(this.bioLab);

            // An unknown saved quest reads as Inactive and not complete, while the known racer
            // keeps its progress.
            Assert.Equal(Status.Inactive, this.Save.GetQuestProgress(this.bioLab));
            Assert.False(this.Save.IsQuestComplete(this.bioLab));
            Assert.Equal(Status.InProgress, this.Save.GetQuestProgress(this.racer));
        }

        private void TalkTo(TalkInteractable npc)
        {
            // Starts the conversation, then waits until the NPC can be used again, which is when
            // the talk has ended.
            this.Hero.GetComponent<InteractableUser>().StartUsingInteractableWhenAble(npc);
            UnityEngine.EngineLoop.RunFrame();
            RunUntil(() => npc.IsAvailable);
        }

        /// <summary>
        /// Speaks a node as the talker does: runs its events, then gives the node it leads to.
        /// </summary>
        private static DialogueNode Talk(DialogueNode node)
        {
            node.ExecuteEvents();
            return node.GetNextNodeForResponse(new List<DialogueNode>());
        }
    }
}
