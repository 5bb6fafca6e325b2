/*
 * A Reward subtype carrying an invention sprite and an InventionData, both set in the inspector
 * and exposed read-only.
 */
using BitStrap;
using MelbeTiaGames.Tools;
using UnityEngine;

public class Schematic : Reward
{
    [Header("Schematic")]
    [SerializeField]
    [BackingFieldTooltip]
    private Sprite inventionSprite;

    [SerializeField]
    [BackingFieldTooltip]
    private InventionData inventionData;

    public Sprite InventionSprite => this.inventionSprite;

    public InventionData InventionData => this.inventionData;
}
