using UnityEngine;

/// <summary>
/// Component naming the <see cref="Team"/> a WorldObject is on.
/// </summary>
[DisallowMultipleComponent]
public class TeamUser : MonoBehaviour
{
    [SerializeField]
    [Tooltip("The team this object is on.")]
    private Team team;

    public Team Team
    {
        get { return this.team; }
        set { this.team = value; }
    }

    /// <summary>
    /// Tells whether the other is on the opposing side: the Player and Badguys teams oppose each
    /// other, and no other team opposes anyone.
    /// </summary>
    public bool IsOpponentOf(Team otherTeam)
    {
        return (this.team == Team.Player && otherTeam == Team.Badguys)
            || (this.team == Team.Badguys && otherTeam == Team.Player);
    }

    public bool IsOpponentOf(TeamUser other)
    {
        return this.IsOpponentOf(other.Team);
    }
}
