/*
 * Pairs an InventionData asset with its stage (Schematic, Prototyped or Invented) in a form Unity
 * can serialize; the constructor picks the starting stage and SetProgress changes it afterwards.
 */
using MelbeTiaGames.Sparklite;
using MelbeTiaGames.Tools;
using UnityEngine;

[System.Serializable]
public class Invention
{
	[SerializeField] private InventionData inventionData;
	[SerializeField] private Progress currentProgress;

	// Empty Constructor for Serialized Win
	private Invention()
	{
	}

	public Invention(InventionData inventionData, Progress inventionProgress = Progress.Invented)
	{
		this.inventionData = inventionData;

		// Inventions with nothing to invent don't need to be displayed normally
		if (inventionData.PrototypeCost.Count <= 0 || inventionData.InventPartCost.Count <= 0) 
		{
			// Because of the OR, one empty cost list is enough: an invention with prototype costs
			// but no part costs still starts as Invented, whatever stage was passed in.
			inventionProgress = Progress.Invented;
		}

		this.currentProgress = inventionProgress;
	}

	public enum Progress
	{
		Schematic,
		Prototyped,
		Invented
	}


	public InventionData InventionData
	{
		get 
		{
			return this.inventionData;
		}
	}

	public Progress CurrentProgress
	{
		get 
		{
			return this.currentProgress;
		}
	}

	public void SetProgress(Progress progress)
	{
		this.currentProgress = progress;
	}
}
