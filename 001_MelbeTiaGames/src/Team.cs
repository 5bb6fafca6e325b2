/// <summary>
/// Sides a WorldObject can be on. Damage between members of one team is friendly fire, and only
/// the Player and Badguys teams are opponents of each other.
/// </summary>
public enum Team
{
    Neutral,
    Player,
    Badguys,
    Environment,
}
