/*
 * Serializable inspector container for currency-collection achievement settings. It holds the
 * currency that counts, the stat tracking sparklite collection, and an in-run achievement with its
 * integer threshold, all exposed as read-only properties.
 */
using UnityEngine;

[System.Serializable]
public class CurrencyCollectionAchievementData
{
    [NotNull]
    [SerializeField]
    [Tooltip("The specific Inventions that yield this achievement.")]
    private Currency qualifyingSparkliteCurrency;

    [NotNull]
    [SerializeField]
    private UserStat collectSparkliteStat;

    [NotNull]
    [SerializeField]
    [MelbeTiaGames.Tools.BackingFieldTooltip]
    private UserAchievement getALotOfScrapInRunAchievement;

    /// <summary>
    /// A plain int with no range attribute, so the inspector accepts zero or negatives; this class
    /// only stores it and makes no comparison.
    /// </summary>
    [SerializeField]
    [MelbeTiaGames.Tools.BackingFieldTooltip]
    private int getALotOfScrapInRunAchievementThreshold;

    public Currency QualifyingSparkliteCurrency
    {
        get { return this.qualifyingSparkliteCurrency; }
    }

    public UserStat CollectSparkliteStat
    {
        get { return this.collectSparkliteStat; }
    }

    public UserAchievement GetALotOfScrapInRunAchievement
    {
        get { return this.getALotOfScrapInRunAchievement; }
    }

    public int GetALotOfScrapInRunAchievementThreshold
    {
        get { return this.getALotOfScrapInRunAchievementThreshold; }
    }
}
