/// <summary>
/// Decision to choose a new Flee destination Destination
/// </summary>
public class DecisionChooseFleeDestination : Decision<BrainAIFighter.Messages.ChooseFleeDestination>
{
    /// <summary>
    /// Holds both the position to flee to and the object being fled from.
    /// </summary>
    public new class Results : DecisionResults
    {
        /// <summary>
        /// The top-down position that the character should flee.
        /// </summary>
        /// <value>The flee destination top-down position.</value>
        public TopDown2DVector FleeDestination { get; set; }

        /// <summary>
        /// The fleeing target.
        /// </summary>
        /// <value>The flee from target.</value>
        public WorldObject FleeFromTarget { get; set; }
    }

    public DecisionChooseFleeDestination(Results derivedResults) : base(derivedResults)
    {
    }

    public override void SetResultsReference(ref BrainAIFighter.Messages.ChooseFleeDestination msg)
    {
        // Throws InvalidCastException if the results object is of a different type.
        msg.DecisionResults = (Results)this.DecisionResults;
    }
}
