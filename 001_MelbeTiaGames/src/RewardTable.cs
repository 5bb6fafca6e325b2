/*
 * Asset that maps RewardSourceID assets to rewards through a serialized list. Lookups scan the
 * list in order and return the first match, or null when nothing matches.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// A lookup server for finding a Reward based on a reward source ID.
/// </summary>
public class RewardTable : ScriptableObject
{
    [SerializeField]
    List<RewardEntry> entries;

    /// <summary>
    /// Not serialized and never reassigned, so Version is 1 on every instance.
    /// </summary>
    private int version = 1;

    public int Version { get { return version; } }

    public Reward GetRewardForID(RewardSourceID id)
    {
        var rewardForID = this.entries.FirstOrDefault(r => r.SourceID == id);
        return rewardForID == null ? null : rewardForID.Reward;
    }

    public RewardSourceID GetSourceIDForSaveableGUID(string guidAsString)
    {
        var saveableGUID = new SaveableGUID(guidAsString);
        return this.GetSourceIDForSaveableGUID(saveableGUID);
    }

    public RewardSourceID GetSourceIDForSaveableGUID(SaveableGUID guid)
    {
        // Reads SourceID.SaveableGUID of every entry it scans, so each entry before the match
        // needs a source ID assigned. The string overload builds a SaveableGUID from the text and
        // then comes here.
        var rewardForID = this.entries.FirstOrDefault(r => r.SourceID.SaveableGUID == guid);
        return rewardForID == null ? null : rewardForID.SourceID;
    }

    [System.Serializable]
    public class RewardEntry
    {
        [SerializeField]
        RewardSourceID sourceID;

        [SerializeField]
        Reward reward;

        public RewardSourceID SourceID { get { return this.sourceID; } set { this.sourceID = value; } }

        public Reward Reward { get { return this.reward; } set { this.reward = value; } }
    }
}
