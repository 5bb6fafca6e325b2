/*
 * One configurable effect of a gear. The mechanic decides whether statModifier or
 * enabledFunctionality applies, and ConditionalShow hides the other field in the inspector. The
 * condition fields sit apart in their own region.
 */
using UnityEngine;

[System.Serializable]
public struct GearAttribute
{
    #region not currently supported functionality - BEG
    [SerializeField]
    [Tooltip("")]
    private bool hasCondition;

    [SerializeField]
    [Tooltip("")]
    [MelbeTiaGames.Tools.ConditionalShow("hasCondition", true)]
    private Condition condition;

    [SerializeField]
    [Tooltip("")]
    [Range(0f, 100f)]
    private float chanceToOccur;
    #endregion not currently supported functionality - END

    [Space]
    [SerializeField]
    [MelbeTiaGames.Tools.BackingFieldTooltip]
    private GearMechanic mechanic;

    [Space]
    [SerializeField]
    [Tooltip("")]
    [MelbeTiaGames.Tools.ConditionalShow("mechanic", true, (int)GearMechanic.AffectStat)]
    private StatModifier statModifier;

    [SerializeField]
    [Tooltip("")]
    [MelbeTiaGames.Tools.ConditionalShow("mechanic", true, (int)GearMechanic.EnablesFunctionality)]
    private GearEnabledFunctionality enabledFunctionality;

    public GearMechanic Mechanic
    {
        get
        {
            return this.mechanic;
        }
    }

    public StatModifier StatModifier
    {
        get
        {
            return this.statModifier;
        }
    }

    public GearEnabledFunctionality EnabledFunctionality
    {
        get
        {
            return this.enabledFunctionality;
        }
    }

    /// <summary>
    /// With hasCondition set, this returns initialValue and discards cumulativeValue: if earlier
    /// attributes raised a value from 10 to 12, this returns 10. Otherwise the result comes from
    /// statModifier.TryApply with the same three arguments.
    /// </summary>
    public float TryApplyToStatValue(StatDescriptor statDescriptor, float cumulativeValue, float initialValue)
    {
        if (this.hasCondition)
        {
            return initialValue;
        }

        return this.statModifier.TryApply(statDescriptor, cumulativeValue, initialValue);
    }

    /// <summary>
    /// Unity stores serialized enums as integers, and ConditionalShow refers to these members by
    /// their int values, so inserting or reordering members changes what existing assets mean.
    /// </summary>
    public enum GearMechanic
    {
        None,
        EnablesFunctionality,
        AffectStat,
    }

    /// <summary>
    /// Also saved as integers in assets, so inserting or reordering members shifts the
    /// functionality that existing gear enables.
    /// </summary>
    public enum GearEnabledFunctionality
    {
        None,
        HammerShockwave,
        HammerLargeShockwave,
        ThreeHitCombo,
        RocketDash,
        Hammer,
        MontysHaulMinigames,
        Swimming,
        Widgets,
        ClawFisher,
        MuckVac,
        SparkLight,

        MapRevealFoothills,
        MapRevealForest,
        MapRevealSwamp,
        MapRevealDesert,
        MapRevealMountains,

        MapShowDigsiteStickers,
        MapShowVaultStickers,
        CompanionPickups,
        HammerQuickCharge,
        WidgetQuickCharge,
        HammerWalkFast,
        MoreEnergyFromHits,
        EnergyFromDoodads,
        RecycleWidgets,
        VacuumDropsWidgets,
        ImprovedSparkLight,
        MapShowFurnaces,
    }

    [System.Serializable]
    private struct Condition
    {
        [SerializeField]
        [Tooltip("")]
        private Stat stat;

        [SerializeField]
        [Tooltip("")]
        private Comparison conditional;

        [SerializeField]
        [Tooltip("")]
        [Range(0f, 100f)]
        private float percent;

        public enum Comparison
        {
            None,
            Above,
            Below,
            Equal,
            NotEqual
        }

        public enum Stat
        {
            None,
            Health,
            Energy
        }
    }
}
