/*
 * Pickup data for a reward: a toucher qualifies if it is the primary hero's companion and the
 * hero's gear allows companion pickups, or if it has an InventoryUser, and the award adds the
 * reward to an inventory.
 */
using MelbeTiaGames.Tools;
using UnityEngine;

public class RewardPickupInfo : PickupInfo
{
    /// <summary>
    /// Reward object that this Info represents.
    /// </summary>
    [Header("Pickup Reward")]
    [SerializeField]
    [Tooltip("The Reward object.")]
    private Reward reward = null;

    public Reward Reward
    {
        get { return this.reward; }
    }

    public override bool IsTouchColliderValid(Collider2D other)
    {
        GameObject recipientObject = other.GetMasterGameObject();

        // The companion check comes first, so a companion with no InventoryUser can still qualify
        // when the gear allows it.
        if (this.IsRecipientCompanion(recipientObject))
        {
            return this.IsCompanionAbleToPickup();
        }
        else if (recipientObject.GetComponent<InventoryUser>() == null)
        {
            // It doesn't have an inventory user. Return without handling.
            return false;
        }

        return true;
    }

    public override void GiveToObject(GameObject recipient)
    {
        if (this.IsRecipientCompanion(recipient))
        {
            // A companion holds nothing itself, so its pickup goes to the primary player's
            // inventory.
            recipient = Player.Primary.PlayerObject;
        }

        InventoryUser recipientUser = recipient.GetExpectedComponent<InventoryUser>();
        if (recipientUser != null)
        {
            recipientUser.Inventory.AddReward(this.Reward);
        }
    }
}
