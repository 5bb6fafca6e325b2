/*
 * Holds the inspector-set data of a patch reward: its size (1 by 1 unless changed), the gear
 * granted when equipped, the health and max energy it adds, and the data for fusing two of the
 * same patch.
 */
using MelbeTiaGames.Tools;
using UnityEngine;

/// <summary>
/// Reward that adds a patch to the player's inventory.
/// </summary>
public class Patch : Reward
{
	[Header("Patch")]
	[SerializeField]
	[BackingFieldTooltip]
	private Vector2Int patchSize = new Vector2Int(1, 1);
	public Vector2Int PatchSize { get { return this.patchSize; } }

	[SerializeField]
	[BackingFieldTooltip]
	private Gear gearWhenEquipped;
	public Gear GearWhenEquipped { get { return this.gearWhenEquipped; } }

	[SerializeField]
	[Tooltip("Cost to fuse this patch with another of the same type.")]
	private int sparkliteCostToFuse;

	[SerializeField]
	[Tooltip("Optional patch to create when fusing two of these patches together.")]
	private Patch patchWhenFused;
	/// <summary>
	/// Fusing is possible only when a result patch is assigned; its sparklite cost is read through
	/// CostToFuse.
	/// </summary>
	public bool CanBeFused { get { return this.patchWhenFused != null; } }
	public Patch PatchWhenFused { get { return this.patchWhenFused; } }

	[SerializeField]
	[Tooltip("Health to add to the user when this is equipped.")]
	private int healthToAdd;
	public int HealthToAdd { get { return this.healthToAdd; } }

	[SerializeField]
	[Tooltip("Max Energy to add to the user when this is equipped.")]
	private int maxEnergyToAdd;
	public int MaxEnergyToAdd { get { return this.maxEnergyToAdd; } }

	public int CostToFuse { get { return this.sparkliteCostToFuse; } }
}
