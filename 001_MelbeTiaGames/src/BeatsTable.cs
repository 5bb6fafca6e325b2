using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The beats of a save game: which rooms hide them and which have been found. Each playable biome
/// has one town beat (IDs 1 to 5, in the order of BiomeIDUtilities.PlayableBiomes, shown as the
/// drum beats of the band stand) and up to SaveGameData.NumBeatsPerBiome room beats, numbered on
/// from 6. Saved with the MetaLootTable.
/// </summary>
[Serializable]
public class BeatsTable
{
    /// <summary>
    /// Fixed, so every new save hides the beats in the same rooms.
    /// </summary>
    private const int PopulateSeed = 5523;

    [SerializeField]
    private List<Beat> beats = new List<Beat>();

    /// <summary>
    /// Replaces the table with the town beats and, per playable biome, room beats in rooms that
    /// can be placed in that biome. A room holds at most one beat.
    /// </summary>
    public void Populate(List<RoomInfo> allRooms)
    {
        this.beats = new List<Beat>();

        var playableBiomes = BiomeIDUtilities.PlayableBiomes;
        for (int i = 0; i < playableBiomes.Length; i++)
        {
            this.beats.Add(new Beat(i + 1, playableBiomes[i], string.Empty, 0));
        }

        var rng = new System.Random(PopulateSeed);
        int nextBeatID = playableBiomes.Length + 1;
        foreach (BiomeID biome in playableBiomes)
        {
            var candidates = new List<RoomInfo>();
            foreach (RoomInfo room in allRooms)
            {
                if (room != null && !room.NeverFitsZones && (room.AllowedBiomes & biome) != 0 && !this.DoesRoomHaveBeat(room) && !candidates.Contains(room))
                {
                    candidates.Add(room);
                }
            }

            for (int i = 0; i < SaveGameData.NumBeatsPerBiome && candidates.Count > 0; i++)
            {
                int pick = rng.Next(candidates.Count);
                this.beats.Add(new Beat(nextBeatID++, biome, candidates[pick].RoomGUID, rng.Next()));
                candidates.RemoveAt(pick);
            }
        }
    }

    /// <summary>
    /// Rebuilds an older table for the current rooms, keeping the found state of every beat ID
    /// that still exists.
    /// </summary>
    public void UpgradeToVersion2(List<RoomInfo> allRooms)
    {
        var foundBeatIDs = new List<int>();
        if (this.beats != null)
        {
            foreach (Beat beat in this.beats)
            {
                if (beat.Found)
                {
                    foundBeatIDs.Add(beat.BeatID);
                }
            }
        }

        this.Populate(allRooms);
        foreach (int beatID in foundBeatIDs)
        {
            this.SetBeatFoundByID(beatID, false);
        }
    }

    public bool DoesRoomHaveBeat(RoomInfo room)
    {
        return this.GetBeatForRoom(room) != null;
    }

    /// <summary>
    /// The ID of the room's beat; 0 when it has none.
    /// </summary>
    public int GetBeatIDForRoom(RoomInfo room)
    {
        Beat beat = this.GetBeatForRoom(room);
        return beat == null ? 0 : beat.BeatID;
    }

    /// <summary>
    /// The seed for placing the room's beat; 0 when it has none.
    /// </summary>
    public int GetRoomBeatSeed(RoomInfo room)
    {
        Beat beat = this.GetBeatForRoom(room);
        return beat == null ? 0 : beat.Seed;
    }

    /// <summary>
    /// False for IDs that are not in the table.
    /// </summary>
    public bool GetBeatFoundByBeatID(int beatID)
    {
        Beat beat = this.GetBeatByID(beatID);
        return beat != null && beat.Found;
    }

    /// <summary>
    /// Marks the beat found, or unfound again when markUnfound is set. IDs that are not in the
    /// table are ignored.
    /// </summary>
    public void SetBeatFoundByID(int beatID, bool markUnfound)
    {
        Beat beat = this.GetBeatByID(beatID);
        if (beat != null)
        {
            beat.Found = !markUnfound;
        }
    }

    /// <summary>
    /// Awards the beat achievements that the beats found have earned: finding one, half of them
    /// and all of them.
    /// </summary>
    public void AwardBeatAchievements()
    {
        BeatsAchievementData data = ApplicationManager.Instance.GlobalAchievementData.BeatsAchievementData;
        UserAchievements achievements = Player.Primary.User.Achievements;
        int found = this.beats.FindAll(beat => beat.Found).Count;
        if (found > 0)
        {
            achievements.Award(data.FindBeatInWorldAchievement);
        }

        if (found * 2 >= this.beats.Count)
        {
            achievements.Award(data.FindHalfBeatsAchievement);
        }

        if (found == this.beats.Count)
        {
            achievements.Award(data.FindAllBeatsAchievement);
        }
    }

    /// <summary>
    /// The IDs of the biome's found beats, in ID order.
    /// </summary>
    public List<int> GetBeatIDsFoundForBiome(BiomeID biome)
    {
        var beatIDs = new List<int>();
        foreach (Beat beat in this.beats)
        {
            if (beat.Biome == biome && beat.Found)
            {
                beatIDs.Add(beat.BeatID);
            }
        }

        return beatIDs;
    }

    /// <summary>
    /// The lowest ID of the biome's beats not yet found; -1 when all are found.
    /// </summary>
    public int GetUnfoundBeatIDForBiome(BiomeID biome)
    {
        foreach (Beat beat in this.beats)
        {
            if (beat.Biome == biome && !beat.Found)
            {
                return beat.BeatID;
            }
        }

        return -1;
    }

    private Beat GetBeatForRoom(RoomInfo room)
    {
        if (room == null)
        {
            return null;
        }

        string roomGUID = room.RoomGUID;
        foreach (Beat beat in this.beats)
        {
            if (!string.IsNullOrEmpty(beat.RoomGUID) && beat.RoomGUID == roomGUID)
            {
                return beat;
            }
        }

        return null;
    }

    private Beat GetBeatByID(int beatID)
    {
        foreach (Beat beat in this.beats)
        {
            if (beat.BeatID == beatID)
            {
                return beat;
            }
        }

        return null;
    }

    [Serializable]
    private class Beat
    {
        [SerializeField]
        private int beatID;

        [SerializeField]
        private BiomeID biome;

        /// <summary>
        /// Empty for town beats.
        /// </summary>
        [SerializeField]
        private string roomGUID;

        [SerializeField]
        private int seed;

        [SerializeField]
        private bool found;

        public Beat(int beatID, BiomeID biome, string roomGUID, int seed)
        {
            this.beatID = beatID;
            this.biome = biome;
            this.roomGUID = roomGUID;
            this.seed = seed;
        }

        public int BeatID
        {
            get { return this.beatID; }
        }

        public BiomeID Biome
        {
            get { return this.biome; }
        }

        public string RoomGUID
        {
            get { return this.roomGUID; }
        }

        public int Seed
        {
            get { return this.seed; }
        }

        public bool Found
        {
            get { return this.found; }
            set { this.found = value; }
        }
    }
}
