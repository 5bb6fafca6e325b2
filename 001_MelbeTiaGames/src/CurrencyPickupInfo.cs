/*
 * Gives a currency amount, plus an optional emote reward, to the object that touches the pickup. A
 * companion's touch counts only when IsCompanionAbleToPickup allows it, and that pickup is
 * credited to the primary player's inventory. Any other toucher needs an InventoryUser on its
 * master object.
 */
using UnityEngine;
using MelbeTiaGames.Tools;

public class CurrencyPickupInfo : PickupInfo
{
	[HeaderAttribute("Currency")]
	[SerializeField]
	[Tooltip("Provide a reward that can be used to get Ada to emote for currencies.")]
	private Reward rewardForEmote;

	[SerializeField]
	[BackingFieldTooltip]
	private CurrencyAmount currencyAmount;

	public CurrencyAmount CurrencyAmount
	{
		get
		{
			return this.currencyAmount;
		}
	}

	public override bool IsTouchColliderValid( Collider2D other )
	{
		GameObject otherMasterObject = other.GetMasterGameObject();
		if( this.IsRecipientCompanion( otherMasterObject ) )
		{
			return this.IsCompanionAbleToPickup();
		}

		return otherMasterObject.GetComponent<InventoryUser>() != null;
	}

	public override void GiveToObject( GameObject recipient )
	{
		// With no currency set there is nothing to credit, so the method returns before any
		// inventory is changed.
		if( this.CurrencyAmount.Currency == null )
		{
			string.Format(
				"Trying to Give Currency Pickup to recipient [{0}] but currency has no category. CurrencyAmount: [{1}]",
				recipient.name,
				this.currencyAmount.ToString() );

			return;
		}

		if( this.IsRecipientCompanion( recipient ) )
		{
			recipient = Player.Primary.PlayerObject;
		}

		var inventoryUser = recipient.GetExpectedComponent<InventoryUser>();
		inventoryUser.Inventory.AddCurrencyAmount( this.currencyAmount );

		if( this.rewardForEmote != null )
		{
			inventoryUser.Inventory.AddReward( this.rewardForEmote );
		}
	}
}
