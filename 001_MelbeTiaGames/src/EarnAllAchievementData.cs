using System;
using UnityEngine;

/// <summary>
/// Data for the EarnAll achievement which
/// is awarded when collecting all other achievements.
/// </summary>
[System.Serializable]
public class EarnAllAchievementData
{
    [NotNull]
    [SerializeField]
    private UserAchievement earnAllAchievement;

    [NotNull]
    [Tooltip("The other achievements that, when earned, award this achievement.")]
    [SerializeField]
    private UserAchievement[] qualifyingAchievements;

    public UserAchievement EarnAllAchievement
    {
        get { return this.earnAllAchievement; }
    }

    public UserAchievement[] QualifyingAchievements
    {
        get { return this.qualifyingAchievements; }
    }
}
