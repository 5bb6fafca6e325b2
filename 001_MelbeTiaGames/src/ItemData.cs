using MelbeTiaGames.Tools;
using UnityEngine;

/// <summary>
/// Data for instantiating and initializing an Item in the game.
/// </summary>
public abstract class ItemData : InventionData
{
    /// <summary>
    /// Each concrete item data supplies the Item prefab it creates.
    /// </summary>
    public abstract Item Prefab
    {
        get;
    }
}
