/*
 * Decision node that compares a quest's saved progress with a chosen status. It then folds in any
 * chained quest checks with And or Or to produce the bool that the base decision node branches on.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Decision dialogue node to check for the progression of a quest.
/// Takes a quest, and evaluates if its progression is equal to a 
/// predetermined progression.
/// </summary>
public class QuestStatusDecisionNode : BoolDecisionDialogueNode
{
    [Header("Quest Status Decision")]

    [SerializeField]
    private Quest quest;

    [SerializeField]
    private QuestInstance.QuestStatus statusToCheckFor;

    /// <summary>
    /// Applied in array order after the main check. An empty array leaves the main check's result
    /// as the decision.
    /// </summary>
    [SerializeField]
    private ChainedQuestCheck[] chainedQuestChecks;

    /// <summary>
    /// Checks are combined strictly left to right, with no precedence. With the main check true and
    /// chained checks [And false, Or true], the result is (true &amp;&amp; false) || true = true.
    /// Reordering the array can therefore change the outcome.
    /// </summary>
    protected override bool ExecuteDecision(IList<DialogueNode> spokenNodes)
    {
        var save = MelbeTiaGames.Tools.Singleton<ApplicationManager>.Instance.CurrentSaveGameData;
        bool decision = save.GetQuestProgress(this.quest) == this.statusToCheckFor;
        foreach (var chainedQuestCheck in this.chainedQuestChecks)
        {
            bool chainedDecision = save.GetQuestProgress(chainedQuestCheck.Quest) == chainedQuestCheck.Status;
            if (chainedQuestCheck.Op == ChainedQuestCheck.Operation.And)
            {
                decision = decision && chainedDecision;
            }
            else if (chainedQuestCheck.Op == ChainedQuestCheck.Operation.Or)
            {
                decision = decision || chainedDecision;
            }
        }
        return decision;
    }

    /// <summary>
    /// Represents a chainable quest check using AND or OR binary operation
    /// </summary>
    [System.Serializable]
    private class ChainedQuestCheck
    {
        [SerializeField]
        private Operation op;
        public Operation Op
        {
            get
            {
                return this.op;
            }
        }

        [SerializeField]
        private Quest quest;
        public Quest Quest
        {
            get
            {
                return this.quest;
            }
        }

        [SerializeField]
        private QuestInstance.QuestStatus statusToCheckFor;
        public QuestInstance.QuestStatus Status
        {
            get
            {
                return this.statusToCheckFor;
            }
        }

        /// <summary>
        /// Decides how this check's result merges with the running result of every check before it.
        /// </summary>
        public enum Operation
        {
            And,
            Or
        }
    }
}
