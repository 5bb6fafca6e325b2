using MelbeTiaGames.Tools;
using UnityEngine;

/// <summary>
/// Reward that adds a part to the player's inventory.
/// </summary>
public class Part : Reward
{
    [System.Serializable]
    public class EnumKeyedListPart : EnumKeyedList<Part>
    {
    }

    /// <summary>
    /// Category of part the reward grants.
    /// </summary>
    public enum PartTypes
    {
        Basic,
        Special,
        Sparklite
    }

    [Header("Part")]
    [SerializeField]
    [BackingFieldTooltip]
    private PartTypes partType;
    public PartTypes PartType 
    { 
        get 
        { 
            return this.partType;
        } 
    }
}
