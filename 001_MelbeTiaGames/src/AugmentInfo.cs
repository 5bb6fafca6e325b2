/*
 * Holds editor-set data for one augment: an icon, a localized name and description, a reward for
 * training it, and an ordered list of ranks. The number of ranks gives MaxRanks, each rank carries
 * a cost and a tier number, and callers look costs up by zero-based rank index.
 */
using MelbeTiaGames.Tools.SaveGame;
using UnityEngine;

public class AugmentInfo : SaveableScriptableObject
{
    [Header("Augment Info")]
    [SerializeField]
    private Sprite icon;

    [SerializeField]
    private GameStringInfo augmentName;

    [SerializeField]
    private GameStringInfo description;

    [SerializeField]
    private Reward rewardWhenTrained;

    [SerializeField]
    private Rank[] ranks;

    public Sprite Icon
    {
        get
        {
            return this.icon;
        }
    }
    
    public GameStringInfo AugmentName
    {
        get
        {
            return this.augmentName;
        }
    }

    public GameStringInfo Description
    {
        get
        {
            return this.description;
        }
    }

    public Reward RewardWhenTrained
    {
        get
        {
            return this.rewardWhenTrained;
        }
    }

    public int MaxRanks
    {
        get
        {
            return this.ranks.Length;
        }
    }

    /// <summary>
    /// Valid indices run from 0 to MaxRanks - 1. With three ranks, index 3 or -1 throws instead of
    /// returning a cost, and with no ranks every index throws.
    /// </summary>
    public int GetCostForRankIndex(int rankIndex)
    {
        if (rankIndex < 0 || rankIndex >= this.ranks.Length)
        {
            throw new System.IndexOutOfRangeException(string.Format("Trying to get cost for a rank index [{0}] that's out of range.", rankIndex));
        }

        return this.ranks[rankIndex].Cost;
    }

    /// <summary>
    /// Only the first rank decides: a tierAwarded above zero on rank 0 marks the augment as
    /// tier-granted, and an empty rank list yields false rather than throwing.
    /// </summary>
    public bool IsAwardedWithTier()
    {
        return this.ranks.Length > 0 && this.ranks[0].IsReservedForTier;
    }

    [System.Serializable]
    private class Rank
    {
        [SerializeField]
        private int tierAwarded;

        [SerializeField]
        private int cost;

        public int Cost
        {
            get
            {
                return this.cost;
            }
        }

        public int TierAwarded
        {
            get
            {
                return this.tierAwarded;
            }
        }

        public bool IsReservedForTier
        {
            get
            {
                return this.tierAwarded > 0;
            }
        }
    }
}
