/*
 * Credits the inherited currency pickup, then raises the recipient's maximum energy by a fixed
 * amount. The new maximum is written into the current save data so that it persists.
 */
using UnityEngine;
using MelbeTiaGames.Tools;

public class MaxEnergyPickupInfo : CurrencyPickupInfo
{
	[HeaderAttribute("MaxEnergyPickupInfo")]
	[SerializeField]
	[Tooltip("The amount of energy to add to player's Max Energy.")]
	private int amount;

	/// <summary>
	/// Unlike the base class, acceptance depends only on an EnergyUser being present, with no
	/// companion check.
	/// </summary>
	public override bool IsTouchColliderValid( Collider2D other )
	{
		var energyUser = other.GetMasterGameObject().GetComponent<EnergyUser>();
		return energyUser != null;
	}

	public override void GiveToObject( GameObject recipient )
	{
		base.GiveToObject( recipient );

        var energyUser = recipient.GetComponent<EnergyUser>();
        if( energyUser != null )
        {
            this.UpgradeEnergy( energyUser );
        }
	}

    private void UpgradeEnergy( EnergyUser energyUser )
    {
        var energy = energyUser.Energy;
        energy.MaxEnergy += this.amount;
        ApplicationManager.Instance.CurrentSaveGameData.SavedEnergyPoints.Max = energy.MaxEnergy;
    }
}
