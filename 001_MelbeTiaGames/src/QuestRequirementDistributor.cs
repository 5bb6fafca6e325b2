/*
 * Chooses which quests a newly generated world offers from the player's save data, then asks each
 * chosen quest to place its requirements into the room grid. InitializeForSaveGameData has to be
 * called first: the twin check reads the save without a null guard, while completion checks treat
 * a missing save as nothing completed. Each quest line moves from its intro quest to a random
 * unfinished main quest, then to a random bonus quest.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MelbeTiaGames.Tools;
using UnityEngine;

public class QuestRequirementDistributor : Singleton<QuestRequirementDistributor>
{
    [Header("Twin Quests")]
    [SerializeField]
    private QuestLine twinQuestLine;

    [Header("Racer")]
    [SerializeField]
    private QuestLine racerQuestLine;

    [Header("Bio Lab")]
    [SerializeField]
    private Quest bioLabQuest;

    [Header("MonsterHunter")]
    [SerializeField]
    private Quest monsterHunterQuest;

    private SaveGameData saveGame;
    private List<QuestInstance> allQuests;

    /// <summary>
    /// Inspector-edited grouping of one quest line's intro, main and bonus quests.
    /// </summary>
    [Serializable]
    private class QuestLine
    {
        [SerializeField]
        private Quest introQuest;
        [SerializeField]
        private List<Quest> mainQuests;
        [SerializeField]
        private List<Quest> bonusQuests;

        public Quest IntroQuest => this.introQuest;
        public List<Quest> MainQuests => this.mainQuests;
        public List<Quest> BonusQuests => this.bonusQuests;
    }

    public void InitializeForSaveGameData(SaveGameData saveGame)
    {
        this.saveGame = saveGame;
    }

    public void AddQuestRequirementsToGrid(RoomGridBlueprint roomGrid, System.Random rng)
    {
        var questsToPlace = this.GetBestQuestsForWorld(roomGrid, rng);

        foreach (var quest in questsToPlace)
        {
            // A failed placement throws instead of returning, so PlacedQuests is set only when
            // every chosen quest has been placed.
            if (!quest.DistributeQuestRequirements(roomGrid, rng))
            {
                throw new InvalidOperationException($"QuestDistributor failed to distribute quest [{quest.ToString()}], probably due to insufficent valid rooms. Throwing exception so that a new world is regenerated.");
            }
        }

        roomGrid.PlacedQuests = questsToPlace;
    }

    private List<Quest> GetBestQuestsForWorld(RoomGridBlueprint roomGrid, System.Random rng)
    {
        List<Quest> desiredQuests = new List<Quest>();
        
        // The twin line's quest is chosen even when it is then left out because the evacuees are
        // already in town.
        var twinQuest = this.GetQuestFromQuestLine(this.twinQuestLine, rng);
        if (!saveGame.TwinEvacueesAreInTown)
        {
            desiredQuests.Add(twinQuest);
        }

        var racerQuest = this.GetQuestFromQuestLine(this.racerQuestLine, rng);
        desiredQuests.Add(racerQuest);

        if (!this.IsQuestCompleted(this.bioLabQuest))
        {
            desiredQuests.Add(this.bioLabQuest);
        }

        if (!this.IsQuestCompleted(this.monsterHunterQuest))
        {
            desiredQuests.Add(this.monsterHunterQuest);
        }

        return desiredQuests;
    }

    private bool IsQuestCompleted(Quest quest)
    {
        if (this.saveGame == null)
        {
            return false;
        }

        return this.saveGame.IsQuestComplete(quest);
    }

    private Quest GetQuestFromQuestLine(QuestLine questLine, System.Random rng)
    {
        // Until the intro is complete it is the only quest offered; once every main quest is
        // complete, a bonus quest is drawn instead.
        if (this.IsQuestCompleted(questLine.IntroQuest))
        {
            var uncompletedMainQuests = questLine.MainQuests.Where(q => !this.IsQuestCompleted(q)).ToList();
            if (uncompletedMainQuests.Count > 0)
            {
                return uncompletedMainQuests.GetRandomElement(rng);
            }
            else
            {
                return questLine.BonusQuests.GetRandomElement(rng);
            }
        }
        else
        {
            return questLine.IntroQuest;
        }
    }
}
