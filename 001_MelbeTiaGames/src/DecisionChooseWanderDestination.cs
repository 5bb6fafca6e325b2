using PathCreation;

/// <summary>
/// Decision to choose a new Wander destination Destination
/// </summary>
public class DecisionChooseWanderDestination : Decision<BrainAIFighter.Messages.ChooseWanderDestination>
{
    /// <summary>
    /// A wander may resolve to a position, a node or a path; which fields get filled is up to the
    /// handler.
    /// </summary>
    public new class Results : DecisionResults
    {
        /// <summary>
        /// The top-down position where the character is wandering.
        /// </summary>
        /// <value>The wander destination top-down position.</value>
        public TopDown2DVector WanderDestination { get; set; }

        /// <summary>
        /// The node that the character is navigating to to wander.
        /// </summary>
        /// <value>The wander destination node.</value>
        public Node WanderDestinationNode { get; set; }

        /// <summary>
        /// The path that the character is using to wander.
        /// </summary>
        /// <value>The wander path.</value>
        public PathCreator WanderPath { get; set; }
    }

    public DecisionChooseWanderDestination(Results derivedResults) : base(derivedResults)
    {
    }

    public override void SetResultsReference(ref BrainAIFighter.Messages.ChooseWanderDestination msg)
    {
        // Throws InvalidCastException if the results object is of a different type.
        msg.DecisionResults = (Results)this.DecisionResults;
    }
}
