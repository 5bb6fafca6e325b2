/// <summary>
/// The direction in which an attack pushes what it hits.
/// </summary>
public enum AttackDirection
{
    /// <summary>Away from the attacker, pitched up 45 degrees.</summary>
    AllAround,

    /// <summary>Along the attacker's move direction, pitched up 65 degrees.</summary>
    AngledUp,

    /// <summary>Along the attacker's move direction, pitched up 45 degrees.</summary>
    Forward,

    StraightDown,

    StraightUp,
}
