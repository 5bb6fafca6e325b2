using System;

/// <summary>
/// The regions of the world. The values are bits, so one BiomeID can also hold a set of biomes
/// (a room's allowed biomes, the defeated bosses).
/// </summary>
[Flags]
public enum BiomeID
{
    /// <summary>
    /// No biome. Grid filler cells (RoomBlueprint.Null) read as None.
    /// </summary>
    None = 0,

    /// <summary>
    /// Cells outside the playable world; BiomeDistributor writes this value (1) for them.
    /// </summary>
    OutOfBounds = 1 << 0,
    Foothills = 1 << 1,
    Forest = 1 << 2,
    Swamp = 1 << 3,
    Desert = 1 << 4,
    Mountains = 1 << 5,

    /// <summary>
    /// The layer below every surface room.
    /// </summary>
    Caves = 1 << 6,
}
