/*
 * Dialogue event asset that removes a configured reward from the first player's inventory if they
 * have it, otherwise logging a warning.
 */
using UnityEngine;

[CreateAssetMenu(menuName = ("Talker/TalkEvents/TakeReward TalkEvent"))]
public class TakeRewardTalkEvent : TalkEvent
{
	[SerializeField]
	private Reward rewardToTake;

	public override void Execute()
	{
		var player = Player.FromIndex(0);
		if (player == null)
		{
			return;
		}

		var inventory = player.PlayerObject.GetComponent<InventoryUser>().Inventory;
		// Checked first, so removal is only attempted for a reward the player holds.
		if (inventory.HasReward(this.rewardToTake))
		{
			inventory.RemoveReward(this.rewardToTake);
		}
		else
		{
			Debug.LogWarning(string.Format("TalkEvent is trying to take a reward [{0}] from the player that they do not have. Are you sure you chose the right reward for this node?", this.rewardToTake));
		}
	}
}
