using UnityEngine;

/// <summary>
/// Component giving a WorldObject its <see cref="Health"/>.
/// </summary>
[DisallowMultipleComponent]
public class HealthUser : MonoBehaviour
{
    public Health Health { get; private set; }

    /// <summary>
    /// Gives the target a full Health made from the config, reusing a HealthUser it already has
    /// (e.g. one cloned with it).
    /// </summary>
    public static HealthUser CreateComponent(WorldObject target, HealthConfig config)
    {
        HealthUser healthUser = target.GetComponent<HealthUser>();
        if (healthUser == null)
        {
            healthUser = target.gameObject.AddComponent<HealthUser>();
        }

        healthUser.Health = new Health(target, config);
        return healthUser;
    }

    /// <summary>
    /// While invulnerable, every hit is denied.
    /// </summary>
    public void SetInvulnerable(bool isInvulnerable)
    {
        this.Health.IsInvulnerable = isInvulnerable;
    }

    /// <summary>
    /// While invincible, hits are taken but cannot kill.
    /// </summary>
    public void SetInvincible(bool isInvincible)
    {
        this.Health.IsInvincible = isInvincible;
    }
}
