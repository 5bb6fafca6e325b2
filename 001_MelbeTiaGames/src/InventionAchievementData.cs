/*
 * Serializable inspector container that pairs two invention achievements, one for inventing any
 * and one for inventing all, with the array of qualifying inventions. All are exposed read-only,
 * but the property hands back the stored array itself, so changing its elements changes this
 * shared configuration.
 */
using System;
using UnityEngine;

[System.Serializable]
public class InventionAchievementData
{
    [NotNull]
    [SerializeField]
    private UserAchievement inventAnInventionAchievement;

    [NotNull]
    [SerializeField]
    private UserAchievement inventAllInventionsAchievement;

    [NotNull]
    [SerializeField]
    [Tooltip("The specific Inventions that qualify for these achievements.")]
    private InventionData[] qualifyingInventions;

    public UserAchievement InventAnInventionAchievement
    {
        get { return this.inventAnInventionAchievement; }
    }

    public UserAchievement InventAllInventionsAchievement
    {
        get { return this.inventAllInventionsAchievement; }
    }

    public InventionData[] QualifyingInventions
    {
        get { return this.qualifyingInventions; }
    }
}
