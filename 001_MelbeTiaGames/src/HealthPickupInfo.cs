/*
 * Heals a touching object's HealthUser using a damage info whose amount is negated.
 */
using UnityEngine;
using MelbeTiaGames.Tools;

public class HealthPickupInfo : PickupInfo
{
	[HeaderAttribute("Health")]
	[SerializeField]
	[Tooltip("The damage info of the health pickup, should be a damage info with a negative amount.")]
	private DamageInfo healingInfo;

	protected DamageInfo HealingInfo
	{
		get
		{
			return this.healingInfo;
		}
	}

	public override bool IsTouchColliderValid( Collider2D other )
	{
		var healthUser = other.GetMasterGameObject().GetComponent<HealthUser>();
		return healthUser != null;
	}

	public override void GiveToObject( GameObject recipient )
	{
		var healthUser = recipient.GetComponent<HealthUser>();

		if( healthUser != null )
		{
			// Negating the amount turns the stored damage into a heal amount, and the cast then
			// drops any fraction: an Amount of -7.5 heals 7 points.
			healthUser.Health.Heal( (int)( -this.HealingInfo.Amount ) );
		}
	}
}
