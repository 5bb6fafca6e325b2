/*
 * Abstract asset base that stores a reward's shared display data, scrap price and behaviour flags.
 * Its getters fill gaps in that data: missing text becomes GameStringInfo.Empty, and a missing
 * world sprite reuses the reward sprite.
 */
using NaughtyAttributes;
using MelbeTiaGames.Tools;
using MelbeTiaGames.Tools.SaveGame;
using UnityEngine;

/// <summary>
/// Base class for rewards.
/// </summary>
[System.Serializable]
public abstract class Reward : SaveableScriptableObject
{
    [Header("Reward")]
    [SerializeField]
    [BackingFieldTooltip]
    GameStringInfo displayName;

    [SerializeField]
    [ShowAssetPreview(64, 64)]
    Sprite rewardSprite;

    [SerializeField]
    [ShowAssetPreview(128, 128)]
    Sprite worldSprite;

    [SerializeField, BackingFieldTooltip]
    GameStringInfo descriptionText;

    [SerializeField, BackingFieldTooltip]
    int defaultPriceInScrap;

    [SerializeField, BackingFieldTooltip]
    GameStringInfo textWhenAcquired;

    [SerializeField, BackingFieldTooltip]
    bool alwaysShowAcquireText;

    [SerializeField, BackingFieldTooltip]
    bool neverShowAcquireText;

    [SerializeField, BackingFieldTooltip]
    bool breaksOnDeath;

    [SerializeField, BackingFieldTooltip]
    bool isEquippable;

    /// <summary>
    /// Returns GameStringInfo.Empty instead of null, so callers need no null check.
    /// </summary>
    public GameStringInfo DisplayName
    {
        get
        {
            if (this.displayName == null)
            {
                return GameStringInfo.Empty;
            }

            return this.displayName;
        }
    }

    public Sprite RewardSprite { get { return this.rewardSprite; } }

    /// <summary>
    /// Falls back to RewardSprite, which is itself null when neither sprite is assigned.
    /// </summary>
    public Sprite WorldSprite
    {
        get
        {
            if (this.worldSprite != null)
            {
                return this.worldSprite;
            }

            return this.RewardSprite;
        }
    }

    public GameStringInfo DescriptionText
    {
        get
        {
            if (this.descriptionText == null)
            {
                return GameStringInfo.Empty;
            }

            return this.descriptionText;
        }
    }

    public int DefaultPriceInScrap { get { return this.defaultPriceInScrap; } }

    /// <summary>
    /// Falls back first to DescriptionText and then to GameStringInfo.Empty, so an asset with
    /// neither text set still yields a non-null value.
    /// </summary>
    public GameStringInfo TextWhenAcquired
    {
        get
        {
            if (this.textWhenAcquired == null)
            {
                return this.DescriptionText;
            }

            return this.textWhenAcquired;
        }
    }

    public bool AlwaysShowAcquireText { get { return this.alwaysShowAcquireText; } }

    public bool NeverShowAcquiredText { get { return this.neverShowAcquireText; } }
    public bool BreaksOnDeath { get { return this.breaksOnDeath; } }

    public bool IsEquippable { get { return this.isEquippable; } }
}
