using MelbeTiaGames.StateMachine;
using MelbeTiaGames.Tools;
using UnityEngine;

/// <summary>
/// The Sludge is a fighter NPC using the default fighter behaviour.
/// </summary>
public class Sludge : Fighter
{
    /// <summary>
    /// Adds no states of its own and keeps every FighterStateMachine behaviour.
    /// </summary>
    protected class SludgeStateMachine : FighterStateMachine
    {
    }
}
