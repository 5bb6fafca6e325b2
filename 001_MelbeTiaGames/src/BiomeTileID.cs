/// <summary>
/// The kinds of tile a BiomeInfo supplies for each height.
/// </summary>
public enum BiomeTileID
{
    Ground,
    DiagonalGround,
    Wall,
    DiagonalWall,
    DiagonalWallBottom,
    RampNorth,
    RampEast,
    RampSouth,
    RampWest,
    ShallowWater,
    DiagonalShallowWater,
    Path,
    PathDiagonal,
    DeepWater,
    DiagonalDeepWater,
    Pit,
    PitDiagonal,
    Muck,
    DiagonalMuck,
    ToughMuck,
    DiagonalToughMuck,
    Acid,
    AcidDiagonal,
    Ice,
    IceDiagonal,
    TrimTop,
    TrimBottom,

    /// <summary>
    /// The middle tiles of a diagonal wall (the diagonal wall tiles).
    /// </summary>
    WallDiagonal = DiagonalWall,

    /// <summary>
    /// The first tile of a diagonal wall, where it meets the ground (the diagonal wall bottoms).
    /// </summary>
    WallDiagonalTop = DiagonalWallBottom,
}
