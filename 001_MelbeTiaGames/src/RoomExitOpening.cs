/// <summary>
/// The state of one side of a room layout. Closed is the default value, so a new RoomExits is
/// closed on every side.
/// </summary>
public enum RoomExitOpening
{
    Closed = 0,
    Open,

    /// <summary>
    /// The side fits both an open and a closed wall.
    /// </summary>
    Either,
}
