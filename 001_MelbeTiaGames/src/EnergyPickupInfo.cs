/*
 * Adds the configured energy value to a touching object that carries an EnergyUser.
 */
using UnityEngine;
using MelbeTiaGames.Tools;

public class EnergyPickupInfo : PickupInfo
{
	[HeaderAttribute("Energy")]
	[SerializeField]
	[Tooltip("The value of the energy pickup.")]
	private int value;

	private int Value
	{
		get
		{
			return this.value;
		}
	}

	public override bool IsTouchColliderValid( Collider2D other )
	{
		var energyUser = other.GetMasterGameObject().GetComponent<EnergyUser>();
		return energyUser != null;
	}

	public override void GiveToObject( GameObject recipient )
	{
		// The component is looked up on the recipient itself rather than its master object, and
		// without one nothing is given.
		var energyUser = recipient.GetComponent<EnergyUser>();

		if( energyUser != null )
		{
			energyUser.Energy.GainEnergy( this.Value );
		}
	}
}
