using System;
using MelbeTiaGames.StateMachine;
using MelbeTiaGames.Tools;
using UnityEngine;

/// <summary>
/// Creates a struct of Data for gadgets and the game to handle
/// </summary>
public class GadgetData : ItemData
{
    [Space]
    [Header("Gadget Data")]
    [SerializeField]
    [BackingFieldTooltip]
    private Gadget prefab;

    /// <summary>
    /// Exposes the gadget prefab as the item prefab.
    /// </summary>
    public override Item Prefab
    {
        get { return this.prefab; }
    }

    /// <summary>
    /// A concrete, non-generic subclass so Unity can serialize the list.
    /// </summary>
    [Serializable]
    public class EnumKeyedListGadgetData : EnumKeyedList<GadgetData>
    {
    }
}
