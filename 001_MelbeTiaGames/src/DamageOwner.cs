using UnityEngine;

/// <summary>
/// Who is credited with a source of damage, and the team it fought for when the damage was made.
/// </summary>
public class DamageOwner
{
    /// <summary>
    /// Damage that nobody dealt, such as the world's hazards.
    /// </summary>
    public static readonly DamageOwner None = new DamageOwner(null);

    /// <summary>
    /// The team is read from the owner's TeamUser now, so it stays known after the owner is
    /// destroyed. An owner without one counts as Neutral.
    /// </summary>
    public DamageOwner(WorldObject worldObject)
    {
        this.WorldObject = worldObject;

        TeamUser teamUser = worldObject != null ? worldObject.GetComponent<TeamUser>() : null;
        this.Team = teamUser != null ? teamUser.Team : Team.Neutral;
    }

    /// <summary>
    /// Gets the owning object, or null for <see cref="None"/>.
    /// </summary>
    public WorldObject WorldObject { get; private set; }

    public Team Team { get; private set; }
}
