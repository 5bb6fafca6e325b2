using UnityEngine;

/// <summary>
/// A counter the platform keeps for the user (enemies defeated, pickups dug up...); the asset's
/// name is its id on the platform.
/// </summary>
public class UserStat : ScriptableObject
{
}
