/*
 * Debug toggles stored as booleans in the primary Player's user profile, except HUD hiding, which
 * lives only in a static field. Each persisted property reads through GetSavedBool and writes
 * through SetAndSaveBool. SetAndSaveBool saves the whole profile to storage after every change.
 * Setting IsHUDHidden also asks the spawned HUD, when it is the Sparklite HUD type, to recheck its
 * debug visibility.
 */
using MelbeTiaGames.Tools;
using Rewired;
using UnityEngine;

/// <summary>
/// Sparklite-specific debug variables (to cleanly separate it from the more generic debug variables)
/// </summary>
public static class SparkliteDebug
{
    /// <summary>
    /// The profile keys under which each persisted debug flag is stored.
    /// </summary>
    private const string InvincibilityProfileValueID = "DEBUG_IsInvincible";
    private const string InfiniteEnergyProfileValueID = "DEBUG_HasInfiniteEnergy";
    private const string EasyKillProfileValueID = "DEBUG_IsEasyKillEnabled";
    private const string FastSpeedProfileValueID = "DEBUG_IsFastSpeedEnabled";
    private const string WorldMapVisibilityProfileValueID = "DEBUG_IsWorldMapVisible";
    /// <summary>
    /// Not written to the profile, so it does not carry over between runs the way the other flags
    /// do.
    /// </summary>
    private static bool isHUDHidden;

    public static bool IsInvulnerable
    {
        get
        {
            return SparkliteDebug.GetSavedBool(SparkliteDebug.InvincibilityProfileValueID);
        }

        set
        {
            SparkliteDebug.SetAndSaveBool(SparkliteDebug.InvincibilityProfileValueID, value);
        }
    }

    /// <summary>
    /// Infinite energy determines whether abilities take energy to use.
    /// </summary>
    public static bool HasInfiniteEnergy
    {
        get
        {
            return SparkliteDebug.GetSavedBool(SparkliteDebug.InfiniteEnergyProfileValueID);
        }

        set
        {
            SparkliteDebug.SetAndSaveBool(SparkliteDebug.InfiniteEnergyProfileValueID, value);
        }
    }

    /// <summary>
    /// Determines whether enemies get instantly killed.
    /// </summary>
    public static bool IsEasyKillEnabled
    {
        get
        {
            return SparkliteDebug.GetSavedBool(SparkliteDebug.EasyKillProfileValueID);
        }

        set
        {
            SparkliteDebug.SetAndSaveBool(SparkliteDebug.EasyKillProfileValueID, value);
        }
    }

    public static bool IsFastSpeedEnabled
    {
        get
        {
            return SparkliteDebug.GetSavedBool(SparkliteDebug.FastSpeedProfileValueID);
        }

        set
        {
            SparkliteDebug.SetAndSaveBool(SparkliteDebug.FastSpeedProfileValueID, value);
        }
    }

    public static bool IsWorldMapVisible
    {
        get
        {
            return SparkliteDebug.GetSavedBool(SparkliteDebug.WorldMapVisibilityProfileValueID);
        }

        set
        {
            SparkliteDebug.SetAndSaveBool(SparkliteDebug.WorldMapVisibilityProfileValueID, value);
        }
    }

    public static bool IsHUDHidden
    {
        get
        {
            return SparkliteDebug.isHUDHidden;
        }

        set
        {
            SparkliteDebug.isHUDHidden = value;
            // The type test is also false when no HUD has been spawned, so the call is skipped in
            // that case.
            if (LevelManager.Instance.SpawnedHUD is MelbeTiaGames.Sparklite.UI.HUD)
            {
                ((MelbeTiaGames.Sparklite.UI.HUD)(LevelManager.Instance.SpawnedHUD)).RecheckDebugVisibility();
            }
        }
    }

    private static void SetAndSaveBool(string profileValueID, bool value)
    {
        // No null checks here, unlike GetSavedBool, so setting a flag requires a primary player
        // with a user.
        Player.Primary.User.Profile.SetBool(profileValueID, value);
        Player.Primary.User.SaveProfileToStorage();
    }

    private static bool GetSavedBool(string profileValueID, bool defaultValue = false)
    {
        // Returns defaultValue (false unless given) when there is no primary player or user. The
        // same default is also passed to GetBool.
        return Player.Primary?.User?.Profile.GetBool(profileValueID, defaultValue) ?? defaultValue;
    }
}
