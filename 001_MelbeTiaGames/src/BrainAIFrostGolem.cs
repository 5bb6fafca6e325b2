using UnityEngine;
using MelbeTiaGames.StateMachine;
using MelbeTiaGames.Tools;

using Rewired;

/// <summary>
///     AI for the FrostGolem minion.
/// </summary>
public class BrainAIFrostGolem : BrainAIFighter
{
    /// <summary>
    /// Only defers to the base rule; no extra targeting limits for this minion.
    /// </summary>
    public override bool CanObjectBeTargeted( WorldObject target )
    {
        return base.CanObjectBeTargeted( target );
    }
}
