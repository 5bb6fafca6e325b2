/*
 * Serializable inspector container holding three achievement references, for finding a beat, half
 * the beats and all beats. Each is exposed through a read-only property, and this class only
 * stores them with no award logic.
 */
using System;

[Serializable]
public class BeatsAchievementData
{
    [NotNull]
    [UnityEngine.SerializeField]
    private UserAchievement findBeatInWorldAchievement;

    [NotNull]
    [UnityEngine.SerializeField]
    private UserAchievement findHalfBeatsAchievement;

    [NotNull]
    [UnityEngine.SerializeField]
    private UserAchievement findAllBeatsAchievement;

    public UserAchievement FindBeatInWorldAchievement
    {
        get { return findBeatInWorldAchievement; }
    }

    public UserAchievement FindHalfBeatsAchievement
    {
        get { return findHalfBeatsAchievement; }
    }

    public UserAchievement FindAllBeatsAchievement
    {
        get { return findAllBeatsAchievement; }
    }
}
