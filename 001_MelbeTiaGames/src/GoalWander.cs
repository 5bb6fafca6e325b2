using System;
using System.Collections.Generic;
using MelbeTiaGames.Tools;

/// <summary>
/// Goal to wander: go where the brain decides (a position, a node or a path), then look around.
/// </summary>
public class GoalWander : Goal
{
    private readonly Config config;
    private DecisionChooseWanderDestination.Results wanderResults;

    public GoalWander(BrainAIFighter performer, Config config) : base(performer)
    {
        this.config = config;
    }

    protected override void SetupTasks(List<Func<Task>> taskList)
    {
        this.AddWanderTasks(taskList);
    }

    /// <summary>
    /// Adds the tasks of one wander. The look around is left out when the config allows it no
    /// time.
    /// </summary>
    protected void AddWanderTasks(List<Func<Task>> taskList)
    {
        this.wanderResults = new DecisionChooseWanderDestination.Results();
        taskList.Add(() => new DecisionChooseWanderDestination(this.wanderResults));
        taskList.Add(this.CreateNavTask);

        if (this.config.LookAroundDuration.Max > 0f)
        {
            taskList.Add(() => new TaskLookAround(this.config.LookAroundDuration.GetRandomValueWithinBounds()));
        }
    }

    private Task CreateNavTask()
    {
        float timeout = this.config.OptionalNavTimeout.GetRandomValueWithinBounds();
        if (this.wanderResults.WanderPath != null)
        {
            return new TaskNavToDestination(this.wanderResults.WanderPath, this.config.WanderSpeedScale, TaskNavToDestination.DefaultDestinationTolerance, timeout);
        }

        if (this.wanderResults.WanderDestinationNode != null)
        {
            return new TaskNavToDestination(this.wanderResults.WanderDestinationNode, this.config.WanderSpeedScale, false, TaskNavToDestination.DefaultDestinationTolerance, timeout);
        }

        return new TaskNavToDestination(this.wanderResults.WanderDestination, this.config.WanderSpeedScale, TaskNavToDestination.DefaultDestinationTolerance, timeout);
    }

    /// <summary>
    /// How a fighter wanders.
    /// </summary>
    [Serializable]
    public class Config
    {
        /// <summary>
        /// Share of full speed to wander at.
        /// </summary>
        public float WanderSpeedScale = 1f;

        /// <summary>
        /// Seconds after which a wander ends before arriving; zero for never.
        /// </summary>
        public FloatBounds OptionalNavTimeout = new FloatBounds(0f, 0f);

        /// <summary>
        /// Seconds to look around after arriving; zero to skip it.
        /// </summary>
        public FloatBounds LookAroundDuration = new FloatBounds(0f, 0f);
    }
}
