/*
 * Credits the inherited currency pickup, then raises the recipient's maximum health by a fixed
 * amount. The new maximum is mirrored into the current save data.
 */
using UnityEngine;
using MelbeTiaGames.Tools;

public class MaxHealthPickupInfo : CurrencyPickupInfo
{
	[HeaderAttribute("MaxHealthPickupInfo")]
	[SerializeField]
	[Tooltip("The amount of health to add to player's max health.")]
	private int amount;

	public override bool IsTouchColliderValid( Collider2D other )
	{
		var healthUser = other.GetMasterGameObject().GetComponent<HealthUser>();
		return healthUser != null;
	}

	public override void GiveToObject( GameObject recipient )
	{
		base.GiveToObject( recipient );

        var healthUser = recipient.GetComponent<HealthUser>();
        if( healthUser != null )
        {
            this.UpgradeHealth( healthUser );
        }
	}

    private void UpgradeHealth( HealthUser healthUser )
    {
        var health = healthUser.Health;
        health.MaxHealth += this.amount;
        // The saved value is copied from the raised maximum: a maximum of 5 plus an amount of 2
        // stores 7.
        ApplicationManager.Instance.CurrentSaveGameData.SavedHealthPoints.Max = health.MaxHealth;
    }
}
