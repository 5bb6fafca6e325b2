using System;

/// <summary>
/// The sides of a room, as bits: a set bit is an open wall (an exit). The maze tools store these
/// values as ints in grids, with <see cref="NotInGrid"/> marking cells that hold no room.
/// </summary>
[Flags]
public enum RoomWalls
{
    None = 0,
    North = 1 << 0,
    East = 1 << 1,
    South = 1 << 2,
    West = 1 << 3,

    /// <summary>
    /// A grid cell that is not part of the maze (-1, every bit set).
    /// </summary>
    NotInGrid = -1,
}
