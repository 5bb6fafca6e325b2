using UnityEngine;

/// <summary>
/// ItemAcquiredFX is an FX that tells the player what they unlocked or acquired in a particular level.
/// </summary>
public class ItemAcquiredFX : FX
{
    [Header("ItemAcquired")]
    [MelbeTiaGames.Tools.BackingFieldTooltip]
    [SerializeField]
    private Reward reward;

    [NotNull]
    [SerializeField]
    [Tooltip("Link to the sprite renderer to render the item into.")]
    private SpriteRenderer itemSpriteRenderer;

    /// <summary>
    /// Gets or sets the reward.
    /// </summary>
    /// <value>The reward.</value>
    public Reward Reward
    {
        get
        {
            return this.reward;
        }

        set
        {
            this.reward = value;
            this.RefreshRewardSprite();
        }
    }

    protected override void LateInitialize()
    {
        base.LateInitialize();
        // Runs again after initialize so a reward set in the inspector appears before any setter
        // call.
        this.RefreshRewardSprite();
    }

    private void RefreshRewardSprite()
    {
        // Reward must be non-null whenever this runs, at LateInitialize or on every set.
        this.itemSpriteRenderer.sprite = this.Reward.WorldSprite;
    }
}
