/// <summary>
/// Decision to choose a new Chase distance
/// </summary>
public class DecisionChooseChaseDistance : Decision<BrainAIFighter.Messages.ChooseChaseDistance>
{
    /// <summary>
    /// The different methods we use to choose our Chase destination
    /// </summary>
    public enum ChaseMode
    {
        TargetNode,
        StampedPosition
    }

    /// <summary>
    /// Must be the type passed to the constructor, because SetResultsReference casts to it.
    /// </summary>
    public new class Results : DecisionResults
    {
        /// <summary>
        /// The determined chase distance
        /// </summary>
        /// <value>The chase distance.</value>
        public float ChaseDistance { get; set; }
    }

    public DecisionChooseChaseDistance(Results derivedResults) : base(derivedResults)
    {
    }

    public override void SetResultsReference(ref BrainAIFighter.Messages.ChooseChaseDistance msg)
    {
        // Throws InvalidCastException if the results object is of a different type.
        msg.DecisionResults = (Results)this.DecisionResults;
    }
}
