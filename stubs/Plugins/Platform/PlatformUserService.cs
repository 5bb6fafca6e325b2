// Stands in for the platform's user service (sign-in, achievements and stats, profile storage):
// the user is always signed in locally, and what the platform would keep is kept in files under
// Application.persistentDataPath.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using UnityEngine;

/// <summary>
/// The platform's user service as the game's User classes use it: the signed-in
/// user, their stored files, and the achievements and stats recorded for them (kept in
/// "UserAchievements.json").
/// </summary>
public static class PlatformUserService
{
    private const string AchievementsFileName = "UserAchievements.json";

    private static Record record;

    /// <summary>
    /// The signed-in user's name: the local account's.
    /// </summary>
    public static string UserName
    {
        get { return Environment.UserName; }
    }

    /// <summary>
    /// Signs the user in; the local user is always signed in.
    /// </summary>
    public static bool SignIn()
    {
        return true;
    }

    /// <summary>
    /// The contents of the user's stored file, or null when there is none.
    /// </summary>
    public static string ReadFile(string fileName)
    {
        string path = PlatformUserService.PathOf(fileName);
        return File.Exists(path) ? File.ReadAllText(path) : null;
    }

    /// <summary>
    /// Stores a file for the user.
    /// </summary>
    public static void WriteFile(string fileName, string contents)
    {
        File.WriteAllText(PlatformUserService.PathOf(fileName), contents);
    }

    /// <summary>
    /// Whether the achievement with this id has been unlocked.
    /// </summary>
    public static bool IsAchievementUnlocked(string id)
    {
        return PlatformUserService.Recorded.Achievements.Contains(id);
    }

    /// <summary>
    /// Unlocks the achievement with this id.
    /// </summary>
    public static void UnlockAchievement(string id)
    {
        if (PlatformUserService.Recorded.Achievements.Add(id))
        {
            PlatformUserService.Store();
        }
    }

    /// <summary>
    /// The value of the stat with this id (0 when never set).
    /// </summary>
    public static int GetStat(string id)
    {
        return PlatformUserService.Recorded.Stats.TryGetValue(id, out int value) ? value : 0;
    }

    /// <summary>
    /// Sets the value of the stat with this id.
    /// </summary>
    public static void SetStat(string id, int value)
    {
        PlatformUserService.Recorded.Stats[id] = value;
        PlatformUserService.Store();
    }

    /// <summary>
    /// Locks every achievement and clears every stat.
    /// </summary>
    public static void ResetAll()
    {
        PlatformUserService.record = new Record();
        PlatformUserService.Store();
    }

    /// <summary>
    /// The ids of the unlocked achievements.
    /// </summary>
    public static IEnumerable<string> UnlockedAchievements
    {
        get { return PlatformUserService.Recorded.Achievements; }
    }

    /// <summary>
    /// The stats with their values.
    /// </summary>
    public static IEnumerable<KeyValuePair<string, int>> Stats
    {
        get { return PlatformUserService.Recorded.Stats; }
    }

    private static Record Recorded
    {
        get
        {
            if (PlatformUserService.record == null)
            {
                string json = PlatformUserService.ReadFile(PlatformUserService.AchievementsFileName);
                PlatformUserService.record = json == null ? new Record() : JsonSerializer.Deserialize<Record>(json);
            }

            return PlatformUserService.record;
        }
    }

    private static string PathOf(string fileName)
    {
        return Path.Combine(Application.persistentDataPath, fileName);
    }

    private static void Store()
    {
        PlatformUserService.WriteFile(PlatformUserService.AchievementsFileName, JsonSerializer.Serialize(PlatformUserService.record));
    }

    private sealed class Record
    {
        public HashSet<string> Achievements { get; set; } = new HashSet<string>();

        public Dictionary<string, int> Stats { get; set; } = new Dictionary<string, int>();
    }
}
