using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Goal to attacking. This goal relies on being aggro'ed, and does not involve moving since the Brain assumes
/// that attacking is called after this character has been Chased.
/// </summary>
public class GoalAttackNonAggro : Goal
{
    [System.Serializable]
    public struct Config
    {
        public float PostAttackWaitTime;
    }

    private DecisionChooseAttack.Results decisionResults;
    private Config config;

    public GoalAttackNonAggro(BrainAIFighter performer, Config attackNonAggroConfig) : base(performer)
    {
        this.config = attackNonAggroConfig;
        this.decisionResults = new DecisionChooseAttack.Results();
    }

    protected override void SetupTasks(List<System.Func<Task>> taskList)
    {
        // Choose an attack
        taskList.Add(() =>
        {
            return new DecisionChooseAttack(this.decisionResults);
        });

        // Attack
        taskList.Add(() =>
        {
            // The enum is read when this factory runs, after the decision task has completed, not
            // when the task list is set up.
            return new TaskAttack(this.decisionResults.ChosenAttackEnum);
        });

        // Wait for some time after the attack
        taskList.Add(() =>
        {
            return new TaskWait(this.config.PostAttackWaitTime);
        });
    }
}
