/*
 * Serializable inspector container that links the gold card achievement to the one Gear that
 * qualifies for it, both exposed as read-only properties.
 */
using System;
using UnityEngine;

[System.Serializable]
public class MontyAchievementData
{
    [NotNull]
    [SerializeField]
    private UserAchievement goldCardAchievement;

    [NotNull]
    [SerializeField]
    [Tooltip("The specific Gear that yield the GoldCard achievement.")]
    private Gear qualifyingGoldCardGear;

    public UserAchievement GoldCardAchievement
    {
        get { return this.goldCardAchievement; }
    }

    public Gear QualifyingGoldCardGear
    {
        get { return this.qualifyingGoldCardGear; }
    }
}
