using System;
using UnityEngine;

/// <summary>
/// The abstract base for all Decisions that are used as a step in completing a goal.
/// </summary>
/// <typeparam name="T">Type of Message that is used by the decision.</typeparam>
public abstract class Decision<T> : Task, IDecision where T : struct
{
    /// <summary>
    /// The results object is shared: the brain writes into it through the message, and callers read
    /// the same instance afterwards.
    /// </summary>
    protected Decision(DecisionResults derivedResults)
    {
        this.DecisionResults = derivedResults;
    }

    public DecisionResults DecisionResults { get; set; }

    /// <summary>
    /// A new message is built each call and then linked to the shared results object, so
    /// WasDecisionMade reflects whatever the handlers set.
    /// </summary>
    public bool MakeDecision(Brain brain)
    {
        T msg = new T();
        this.SetResultsReference(ref msg);
        brain.SendMsg<T>(msg);

        return this.DecisionResults.WasDecisionMade;
    }

    /// <summary>
    /// Derived decisions attach their typed Results to the message here.
    /// </summary>
    public abstract void SetResultsReference(ref T msg);
}

/// <summary>
/// Decision to choose a new Attack
/// </summary>
public class DecisionChooseAttack : Decision<BrainAIFighter.Messages.ChooseAttack>
{
    /// <summary>
    /// Hides the base Results name; the cast in SetResultsReference requires that this exact type
    /// be passed to the constructor.
    /// </summary>
    public new class Results : DecisionResults
    {
        /// <summary>
        /// Get/Set the chosen enum that represents the Attack. This will be used to query
        /// for the actual Attack behavior.
        /// </summary>
        /// <value>The ChosenAttackEnum to set.</value>
        public Enum ChosenAttackEnum { get; set; }

        /// <summary>
        /// Get/Set the chosen Attack. This can also be set through the
        /// chosenAttackEnum and the supported animation relationships on
        /// the animator component.
        /// </summary>
        /// <value>The chosen Attack to set.</value>
        public Attack ChosenAttack { get; set; }
    }

    public DecisionChooseAttack(Results derivedResults) : base(derivedResults)
    {
    }

    public override void SetResultsReference(ref BrainAIFighter.Messages.ChooseAttack msg)
    {
        // Throws InvalidCastException if the results object is of a different derived type.
        msg.DecisionResults = (Results)this.DecisionResults;
    }
}
