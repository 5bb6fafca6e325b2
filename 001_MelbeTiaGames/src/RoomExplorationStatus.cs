/// <summary>
/// What the player knows of a room on the worldmap.
/// </summary>
public enum RoomExplorationStatus
{
    /// <summary>
    /// Hidden under the clouds.
    /// </summary>
    NotYetKnown = 0,

    /// <summary>
    /// Revealed on the map (by a map or a patch) but not visited.
    /// </summary>
    KnownButUnseen,

    /// <summary>
    /// Visited.
    /// </summary>
    Explored,

    /// <summary>
    /// No room is tracked for the cell.
    /// </summary>
    EmptyRoom,
}
