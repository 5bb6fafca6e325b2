using UnityEngine;

/// <summary>
/// An achievement the platform awards to the user; the asset's name is its id on the platform.
/// </summary>
public class UserAchievement : ScriptableObject
{
}
