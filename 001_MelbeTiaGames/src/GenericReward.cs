using MelbeTiaGames.Tools;
using UnityEngine;

/// <summary>
/// Scriptable Object that stores information about the generic, stackable rewards that Heroes find.
/// </summary>
public class GenericReward : Reward
{
}
