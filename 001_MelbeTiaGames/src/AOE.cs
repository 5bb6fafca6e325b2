using System.Collections.Generic;
using MelbeTiaGames.StateMachine;
using MelbeTiaGames.Tools;
using UnityEngine;

/// <summary>
/// Area of effect: an FX that, as it becomes active, hurts every object with health inside its
/// radius once, on behalf of its owner.
/// </summary>
public class AOE : FX, IDamageOwnerCarrier
{
    [Header("AOE")]
    [SerializeField]
    [Tooltip("The damage dealt to each object inside the area.")]
    private DamageInfo damageInfo;

    [SerializeField]
    [Tooltip("Radius of the area at a scale of 1.")]
    private float radius = 16f;

    [SerializeField]
    [Tooltip("Layers the area hits.")]
    private LayerMask hitLayers = -1;

    private float scale = 1f;

    public DamageOwner DamageOwner { get; set; } = DamageOwner.None;

    /// <summary>
    /// Gets or sets the scale of the area's radius and of the object itself. Set it right after
    /// spawning, before the area becomes active.
    /// </summary>
    public float Scale
    {
        get
        {
            return this.scale;
        }

        set
        {
            this.scale = value;
            this.transform.localScale = Vector3.one * value;
        }
    }

    /// <summary>
    /// Spawns an area of effect owned by the given owner.
    /// </summary>
    public static AOE Spawn(AOE prefab, TopDown2DVector position, DamageOwner owner, float faceHeading = -90f)
    {
        AOE aoe = WorldObject.Spawn2D(prefab, position, faceHeading);
        aoe.DamageOwner = owner ?? DamageOwner.None;
        return aoe;
    }

    /// <summary>
    /// Each object is hit once, however many of its colliders are inside. It is pushed away from
    /// the centre.
    /// </summary>
    private void DealDamage()
    {
        if (this.damageInfo == null)
        {
            return;
        }

        TopDown2DVector center = this.Root.TopDownPosition;
        var victims = new HashSet<WorldObject>();
        foreach (Collider2D collider in Physics2D.OverlapCircleAll(center.WorldSpaceVector, this.radius * this.scale, this.hitLayers))
        {
            WorldObject victim = collider.GetMasterWorldObject();
            if (victim == null || !victims.Add(victim))
            {
                continue;
            }

            HealthUser healthUser = victim.GetComponent<HealthUser>();
            if (healthUser != null)
            {
                TopDown2DVector direction = (victim.Root.TopDownPosition - center).Normalized();
                healthUser.Health.TakeDamage(new Damage(this.damageInfo, victim.Root.TopDownPosition, direction, this.DamageOwner, collider));
            }
        }
    }

    protected class AOEStateMachine : FXStateMachine
    {
        protected class Active : FXStateMachine.Active
        {
            private static void Enter(Instance instance)
            {
                ((AOE)instance.User).DealDamage();
            }
        }
    }
}
