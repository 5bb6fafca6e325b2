/*
 * Serializable aggregate of achievement configuration. It holds a defeat-enemy stat, several
 * standalone achievements, and integer thresholds for blimp multi-hits, accumulated jump-down
 * tiles and consecutive hammer hits. It also nests containers for invention, currency, Monty, beat
 * and earn-all data. Every field comes from the inspector and is exposed only through read-only
 * properties, so nothing here changes at runtime or tests whether a threshold is met.
 */
using System;
using UnityEngine;

/// <summary>
/// This class collects all data that we use for achievements. 
/// It also includes the specific measurements on how to earn some achievements.
/// </summary>
[Serializable]
public class GlobalAchievementData
{
    [NotNull]
    [SerializeField]
    [MelbeTiaGames.Tools.BackingFieldTooltip]
    private UserStat defeatAnEnemyStat;

    [NotNull]
    [SerializeField]
    [MelbeTiaGames.Tools.BackingFieldTooltip]
    private UserAchievement completeAllFurnacesAchievement;

    /// <summary>
    /// Unity serializes an unset int as 0, and no attribute restricts its range.
    /// </summary>
    [SerializeField]
    [MelbeTiaGames.Tools.BackingFieldTooltip]
    private int requiredRCBlimpMultiHits;

    [SerializeField]
    [MelbeTiaGames.Tools.BackingFieldTooltip]
    private int requiredAccumulatedJumpDownTiles;

    [NotNull]
    [SerializeField]
    [MelbeTiaGames.Tools.BackingFieldTooltip]
    private UserAchievement purchaseWidgetAchievement;

    [NotNull]
    [SerializeField]
    [MelbeTiaGames.Tools.BackingFieldTooltip]
    private UserAchievement hammerEnemiesConsecutivelyAchievement;

    [SerializeField]
    [MelbeTiaGames.Tools.BackingFieldTooltip]
    private int requiredConsecutiveHammerHits;

    /// <summary>
    /// Unlike the direct achievement references, the nested containers carry no NotNull. Unity
    /// normally fills serializable class fields with instances rather than leaving them null.
    /// </summary>
    [SerializeField]
    [MelbeTiaGames.Tools.BackingFieldTooltip]
    private InventionAchievementData inventionAchievementData;

    [SerializeField]
    [MelbeTiaGames.Tools.BackingFieldTooltip]
    private CurrencyCollectionAchievementData currencyCollectionAchievementData;

    [SerializeField]
    [MelbeTiaGames.Tools.BackingFieldTooltip]
    private MontyAchievementData montyAchievementData;

    [SerializeField]
    [MelbeTiaGames.Tools.BackingFieldTooltip]
    private BeatsAchievementData beatsAchievementData;

    [SerializeField]
    [MelbeTiaGames.Tools.BackingFieldTooltip]
    private EarnAllAchievementData earnAllAchievementData;

    public UserStat DefeatAnEnemyStat
    {
        get { return this.defeatAnEnemyStat; }
    }

    public UserAchievement CompleteAllFurnacesAchievement
    {
        get { return this.completeAllFurnacesAchievement; }
    }

    public int RequiredRCBlimpMultiHits
    {
        get { return this.requiredRCBlimpMultiHits; }
    }

    public int RequiredAccumulatedJumpDownTiles
    {
        get { return this.requiredAccumulatedJumpDownTiles; }
    }

    public UserAchievement PurchaseWidgetAchievement
    {
        get { return this.purchaseWidgetAchievement; }
    }

    public UserAchievement HammerEnemiesConsecutivelyAchievement
    {
        get { return this.hammerEnemiesConsecutivelyAchievement; }
    }

    public int RequiredConsecutiveHammerHits
    {
        get { return this.requiredConsecutiveHammerHits; }
    }

    /// <summary>
    /// Returns the nested container itself, so callers reach its values through it, for example
    /// InventionAchievementData.QualifyingInventions.
    /// </summary>
    public InventionAchievementData InventionAchievementData
    {
        get { return this.inventionAchievementData; }
    }

    public CurrencyCollectionAchievementData CurrencyCollectionAchievementData
    {
        get { return this.currencyCollectionAchievementData; }
    }

    public MontyAchievementData MontyAchievementData
    {
        get { return this.montyAchievementData; }
    }

    public BeatsAchievementData BeatsAchievementData
    {
        get { return this.beatsAchievementData; }
    }

    public EarnAllAchievementData EarnAllAchievementData
    {
        get { return this.earnAllAchievementData; }
    }
}
