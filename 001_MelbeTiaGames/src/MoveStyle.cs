/// <summary>
/// How a Fighter turns what it wants to do into the move and face directions of its controller.
/// </summary>
public enum MoveStyle
{
    /// <summary>Keeps the current facing and movement.</summary>
    DontUpdate,

    /// <summary>Moves and faces as wanted, independently.</summary>
    DirectControl,

    /// <summary>Faces where it moves.</summary>
    FaceInMoveDirection,

    /// <summary>Moves where it faces.</summary>
    MoveInFaceDirection,

    /// <summary>Turns to face as wanted without moving.</summary>
    LockFeet,

    /// <summary>Moves as wanted without turning.</summary>
    LockFace,

    /// <summary>Moves as wanted while facing the nearest target.</summary>
    ZTarget,
}
