using System;

/// <summary>
/// Lists of biomes and their order of difficulty.
/// </summary>
public static class BiomeIDUtilities
{
    /// <summary>
    /// The biomes a run takes place in, from the easiest to the hardest.
    /// </summary>
    public static readonly BiomeID[] PlayableBiomes = new BiomeID[]
    {
        BiomeID.Foothills,
        BiomeID.Forest,
        BiomeID.Swamp,
        BiomeID.Desert,
        BiomeID.Mountains,
    };

    /// <summary>
    /// Comparison for List.Sort: easier biomes first, in the order of <see cref="PlayableBiomes"/>;
    /// biomes that are not playable go last.
    /// </summary>
    public static int SortBiomesByDifficult(BiomeID a, BiomeID b)
    {
        return GetDifficultyRank(a).CompareTo(GetDifficultyRank(b));
    }

    private static int GetDifficultyRank(BiomeID biome)
    {
        int index = Array.IndexOf(PlayableBiomes, biome);
        return index < 0 ? PlayableBiomes.Length : index;
    }
}
