using MelbeTiaGames.StateMachine;
using UnityEngine.Assertions;

/// <summary>
/// Relies entirely on the shared Cater behaviour; it adds no handlers of its own.
/// </summary>
public class BrainAICatersplitter : BrainAICater
{
    /// <summary>
    /// State machine for driving the brain of Catersplitter.
    /// </summary>
    protected class BrainAICatersplitterStateMachine : BrainAICater.BrainAICaterStateMachine
    {
        /// <summary>
        /// State for handling damage and allowing the player to counter-attack.
        /// </summary>
        protected class Normal : BrainAICater.BrainAICaterStateMachine.Normal
        {
        }
    }
}
