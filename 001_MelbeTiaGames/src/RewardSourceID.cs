/*
 * Empty saveable asset; RewardTable matches its reference or SaveableGUID to find rewards.
 */
using MelbeTiaGames.Tools.SaveGame;
using UnityEngine;

[CreateAssetMenu()]
public class RewardSourceID : SaveableScriptableObject
{
}
