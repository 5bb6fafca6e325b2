/*
 * Builds and looks up a table of furnace room sequences, each tagged with a biome. Generate fills
 * four layouts per biome and draws each difficulty's room index from a static rotating counter. A
 * layout's position in the list is its ID for GetRoomSequenceByID and the ID lists. Because the
 * counters are static, successive biomes within one call and successive Generate calls continue
 * the rotation instead of restarting it.
 */
using System.Collections.Generic;
using MelbeTiaGames.Tools;
using UnityEngine;

[System.Serializable]
public class FurnaceLayoutTable
{
    [SerializeField]
    private List<FurnaceLayout> layouts;

    public FurnaceLayoutTable()
    {
        this.layouts = new List<FurnaceLayout>();
    }

    [System.Serializable]
    public struct FurnaceLayout
    {
        [SerializeField]
        private BiomeID biome;

        [SerializeField]
        private MineLevelManager.FurnaceRoomSequence roomSequence;

        public BiomeID BiomeID
        {
            get { return this.biome; }
            set { this.biome = value; }
        }

        public MineLevelManager.FurnaceRoomSequence RoomSequence
        {
            get { return this.roomSequence; }
            set { this.roomSequence = value; }
        }
    }

    /// <summary>
    /// Each difficulty has its own counter, starting at -1 so that the first read passes 0 to
    /// MathfUtilities.Wrap, which wraps it into the range bounded by 0 and that difficulty's Max
    /// constant. Reading a Next property is not free of side effects, because every read advances
    /// its counter.
    /// </summary>
    private const int MaxVeryEasyIndex = 4;
    private static int LastVeryEasyIndex = -1;
    private static int NextVeryEasyIndex 
    { 
        get { return MathfUtilities.Wrap(++LastVeryEasyIndex, 0, MaxVeryEasyIndex); } 
    }

    private const int MaxEasyIndex = 3;
    private static int LastEasyIndex = -1;
    private static int NextEasyIndex 
    { 
        get { return MathfUtilities.Wrap(++LastEasyIndex, 0, MaxEasyIndex); } 
    }

    private const int MaxMediumIndex = 4;
    private static int LastMediumIndex = -1;
    private static int NextMediumIndex 
    { 
        get { return MathfUtilities.Wrap(++LastMediumIndex, 0, MaxMediumIndex); } 
    }

    private const int MaxHardIndex = 1;
    private static int LastHardIndex = -1;
    private static int NextHardIndex 
    { 
        get { return MathfUtilities.Wrap(++LastHardIndex, 0, MaxHardIndex); } 
    }

    private const int MaxVeryHardIndex = 1;
    private static int LastveryHardIndex = -1;
    private static int NextVeryHardIndex
    { 
        get { return MathfUtilities.Wrap(++LastveryHardIndex, 0, MaxVeryHardIndex); } 
    }

    /// <summary>
    /// Produces 20 layouts in a fixed biome order, so IDs 0-3 are Foothills, 4-7 Forest, 8-11
    /// Swamp, 12-15 Desert and 16-19 Mountains. A difficulty that a biome leaves out gets -1
    /// instead of a counter read, so that counter does not advance for it.
    /// </summary>
    public static FurnaceLayoutTable Generate()
    {
        int numLayoutsPerBiome = 4;
        FurnaceLayoutTable table = new FurnaceLayoutTable();

        // Foothills can have up to medium
        for (int i = 0; i < numLayoutsPerBiome; ++i)
        {
            MineLevelManager.FurnaceRoomSequence layout = new MineLevelManager.FurnaceRoomSequence(
                veryEasyIndex: FurnaceLayoutTable.NextVeryEasyIndex,
                easyIndex: FurnaceLayoutTable.NextEasyIndex,
                mediumIndex: FurnaceLayoutTable.NextMediumIndex,
                hardIndex: -1,
                veryHardIndex: -1);
            
            FurnaceLayout fl = new FurnaceLayout()
            {
                BiomeID = BiomeID.Foothills,
                RoomSequence = layout
            };

            table.layouts.Add(fl);
        }

        // Forest can have upto hard
        for (int i = 0; i < numLayoutsPerBiome; ++i)
        {
            // By this point Foothills has advanced the easy and medium counters four times each,
            // so Forest continues their rotation, and the hard counter is first read here.
            MineLevelManager.FurnaceRoomSequence layout = new MineLevelManager.FurnaceRoomSequence(
                veryEasyIndex: -1,
                easyIndex: FurnaceLayoutTable.NextEasyIndex,
                mediumIndex: FurnaceLayoutTable.NextMediumIndex,
                hardIndex: FurnaceLayoutTable.NextHardIndex,
                veryHardIndex: -1);

            FurnaceLayout fl = new FurnaceLayout()
            {
                BiomeID = BiomeID.Forest,
                RoomSequence = layout
            };

            table.layouts.Add(fl);
        }

        // Swamp can have upto hard
        for (int i = 0; i < numLayoutsPerBiome; ++i)
        {
            MineLevelManager.FurnaceRoomSequence layout = new MineLevelManager.FurnaceRoomSequence(
                veryEasyIndex: -1,
                easyIndex: FurnaceLayoutTable.NextEasyIndex,
                mediumIndex: FurnaceLayoutTable.NextMediumIndex,
                hardIndex: FurnaceLayoutTable.NextHardIndex,
                veryHardIndex: -1);

            FurnaceLayout fl = new FurnaceLayout()
            {
                BiomeID = BiomeID.Swamp,
                RoomSequence = layout
            };

            table.layouts.Add(fl);
        }

        // Desert can have medium and above
        for (int i = 0; i < numLayoutsPerBiome; ++i)
        {
            // Desert is the first biome to read the very hard counter, and it skips the two
            // easiest counters.
            MineLevelManager.FurnaceRoomSequence layout = new MineLevelManager.FurnaceRoomSequence(
                veryEasyIndex: -1,
                easyIndex: -1,
                mediumIndex: FurnaceLayoutTable.NextMediumIndex,
                hardIndex: FurnaceLayoutTable.NextHardIndex,
                veryHardIndex: FurnaceLayoutTable.NextVeryHardIndex);

            FurnaceLayout fl = new FurnaceLayout()
            {
                BiomeID = BiomeID.Desert,
                RoomSequence = layout
            };

            table.layouts.Add(fl);
        }

        // Mountains can have up to all difficulties
        for (int i = 0; i < numLayoutsPerBiome; ++i)
        {
            // Mountains reads all five counters, so each one continues from wherever the earlier
            // biomes left it.
            MineLevelManager.FurnaceRoomSequence layout = new MineLevelManager.FurnaceRoomSequence(
                veryEasyIndex: FurnaceLayoutTable.NextVeryEasyIndex,
                easyIndex: FurnaceLayoutTable.NextEasyIndex,
                mediumIndex: FurnaceLayoutTable.NextMediumIndex,
                hardIndex: FurnaceLayoutTable.NextHardIndex,
                veryHardIndex: FurnaceLayoutTable.NextVeryHardIndex);

            FurnaceLayout fl = new FurnaceLayout()
            {
                BiomeID = BiomeID.Mountains,
                RoomSequence = layout
            };

            table.layouts.Add(fl);
        }

        return table;
    }

    /// <summary>
    /// IDs are just list positions 0 to Count-1, so an empty table returns an empty list.
    /// </summary>
    public List<int> GetAllIds()
    {
        List<int> ids = new List<int>();
        for (int i = 0; i < this.layouts.Count; ++i)
        {
            ids.Add(i);
        }

        return ids;
    }

    public int GetNumLayouts()
    {
        return this.layouts.Count;
    }

    /// <summary>
    /// Indexes the list directly, so an id outside 0 to Count-1 throws ArgumentOutOfRangeException.
    /// </summary>
    public MineLevelManager.FurnaceRoomSequence GetRoomSequenceByID(int id)
    {
        return this.layouts[id].RoomSequence;
    }

    /// <summary>
    /// A linear scan collects the positions of layouts whose biome matches; for a table from
    /// Generate, Forest yields 4, 5, 6 and 7.
    /// </summary>
    public List<int> GetAllLayoutIDsForBiome(BiomeID biome)
    {
        List<int> ids = new List<int>();
        for (int i = 0; i < this.layouts.Count; ++i)
        {
            if (this.layouts[i].BiomeID == biome)
            {
                ids.Add(i);
            }
        }

        return ids;
    }
}
