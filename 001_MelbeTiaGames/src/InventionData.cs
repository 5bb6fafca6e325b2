using UnityEngine;
using System.Collections.Generic;
using MelbeTiaGames.Tools;

/// This class is an abstract container for Invention Data objects
public abstract class InventionData : Reward 
{	
	[Header("Invention Data")]
	// Sprite to represent invention in menu
	[SerializeField, BackingFieldTooltip]
	private Sprite inventionSprite;

	// How much will it cost in mining energy to build this?
	[SerializeField, BackingFieldTooltip]
	private EnergyCost energyCost;
	
	// How much money and parts to get the plans created
	[SerializeField, BackingFieldTooltip]
	private List<CurrencyAmount> prototypeCost;

	// How much to build from the plans you have created
	[SerializeField, BackingFieldTooltip]
	private List<Part> inventPartCost;
	/// <summary>
	/// Currency spent, beside inventPartCost, to build from finished plans.
	/// </summary>
	[SerializeField, BackingFieldTooltip]
	private List<CurrencyAmount> inventCurrencyCost;

	public Sprite InventionSprite
	{
		get 
		{
			return this.inventionSprite;
		}
	}

	public EnergyCost EnergyCost
	{
		get 
		{
			return this.energyCost;
		}
	}

	/// <summary>
	/// Invention treats an empty list here as nothing to invent.
	/// </summary>
	public List<CurrencyAmount> PrototypeCost
	{
		get 
		{
			return this.prototypeCost;
		}
	}

	/// <summary>
	/// Invention treats an empty list here as nothing to invent.
	/// </summary>
	public List<Part> InventPartCost
	{
		get 
		{
			return this.inventPartCost;
		}
	}

	public List<CurrencyAmount> InventCurrencyCost
	{
		get 
		{
			return this.inventCurrencyCost;
		}
	}
}
