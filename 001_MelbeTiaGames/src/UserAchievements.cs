using System;
using UnityEngine;

/// <summary>
/// The user's achievements and stats, as the platform records them.
/// </summary>
public class UserAchievements
{
    /// <summary>
    /// Awards the achievement (once; awarding it again changes nothing), and the earn-all
    /// achievement once every achievement qualifying for it has been awarded.
    /// </summary>
    public void Award(UserAchievement achievement)
    {
        PlatformUserService.UnlockAchievement(achievement.name);
        EarnAllAchievementData earnAll = ApplicationManager.Instance.GlobalAchievementData.EarnAllAchievementData;
        if (Array.IndexOf(earnAll.QualifyingAchievements, achievement) >= 0 && Array.TrueForAll(earnAll.QualifyingAchievements, this.HasAwarded))
        {
            this.Award(earnAll.EarnAllAchievement);
        }
    }

    /// <summary>
    /// Whether the achievement has been awarded.
    /// </summary>
    public bool HasAwarded(UserAchievement achievement)
    {
        return PlatformUserService.IsAchievementUnlocked(achievement.name);
    }

    /// <summary>
    /// Adds <paramref name="amount"/> to the stat.
    /// </summary>
    public void IncrementStat(UserStat stat, int amount = 1)
    {
        PlatformUserService.SetStat(stat.name, PlatformUserService.GetStat(stat.name) + amount);
    }

    /// <summary>
    /// Takes back every achievement and clears every stat.
    /// </summary>
    public void ResetAll()
    {
        PlatformUserService.ResetAll();
    }

    /// <summary>
    /// Logs every awarded achievement and every stat.
    /// </summary>
    public void LogAll()
    {
        foreach (string achievement in PlatformUserService.UnlockedAchievements)
        {
            Debug.LogFormat("Achievement awarded: {0}", achievement);
        }

        foreach (var stat in PlatformUserService.Stats)
        {
            Debug.LogFormat("Stat {0}: {1}", stat.Key, stat.Value);
        }
    }
}
