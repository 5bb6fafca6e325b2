using UnityEngine;

/// <summary>
/// The base class for all DecisionResults. Derived classes should contain
/// results of what was decided.
/// </summary>
public abstract class DecisionResults
{
    /// <summary>
    /// The default is false, so a decision counts as not made unless some handler sets it.
    /// </summary>
    public bool WasDecisionMade { get; set; }
}
