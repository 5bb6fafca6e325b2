/*
 * Traps and damages a Hero that, while touching the pit's child trigger, comes within one world
 * unit of the pit center. LateInitialize wires the trigger's stay and exit events. The stay
 * handler hurts and notifies a Hero once, and the trapped list blocks repeats until the exit
 * handler removes that victim.
 */
using System.Collections.Generic;
using UnityEngine;
using MelbeTiaGames.Tools;

/// @brief A quicksand pit that damages and traps the Hero once they reach its center.
public class DesertQuicksandPit : FX, IDamageOwnerCarrier
{
    [Header("Desert Quicksand Pit")]
    [SerializeField]
    [Tooltip("Damage to deal once the victim reaches the center of the pit.")]
    private DamageInfo pitDamageInfo;

    /// <summary>
    /// Child trigger's collider; its transform position serves as the pit center, and it is passed
    /// into the damage.
    /// </summary>
    private Collider2D damageCollider;
    /// <summary>
    /// Victims already hit; an entry stays until that victim exits the trigger, so repeated stay
    /// events hurt only once per visit.
    /// </summary>
    private List<WorldObject> trappedVictims;
    private DamageOwner damageOwner;

    /// @brief The owner of damage dealt by this pit.
    public DamageOwner DamageOwner
    {
        get
        {
            // Falls back to None so damage built by the pit never carries a null owner.
            if (damageOwner == null)
            {
                return global::DamageOwner.None;
            }

            return damageOwner;
        }

        set
        {
            damageOwner = value;
        }
    }

    /// @copydoc FX::LateInitialize
    protected override void LateInitialize()
    {
        base.LateInitialize();
        trappedVictims = new List<WorldObject>();
        Trigger trigger = this.GetExpectedComponentInChildren<Trigger>(false);
        damageCollider = trigger.GetExpectedComponent<Collider2D>();
        trigger.StayEvent.AddListener(this.OnVictimTouchingPit);
        trigger.ExitEvent.AddListener(this.OnVictimLeftPit);
    }

    private void OnVictimLeftPit(Collider2D victimCollider)
    {
        WorldObject victim = victimCollider.GetMasterWorldObject();
        if (trappedVictims.Contains(victim))
        {
            trappedVictims.Remove(victim);
        }
    }

    private void OnVictimTouchingPit(Collider2D victimCollider)
    {
        WorldObject victim = victimCollider.GetMasterWorldObject();
        if (trappedVictims.Contains(victim))
        {
            return;
        }

        if (victim != null && victim is Hero)
        {
            Vector3 pitCenter = damageCollider.transform.position;
            // Compares squared distance with 1 squared: an offset of (0.6, 0.8) gives 1.0 and
            // traps, while (0.8, 0.8) gives 1.28 and does not.
            if ((victim.Root.TopDownPosition.WorldSpaceVector - pitCenter).sqrMagnitude <= MathfUtilities.Sqr(1f))
            {
                // Added before any damage, so the victim counts as trapped even without damage
                // info or a HealthUser.
                trappedVictims.Add(victim);
                if (pitDamageInfo != null)
                {
                    HealthUser healthUser = victim.GetComponent<HealthUser>();
                    if (healthUser != null)
                    {
                        Damage damage = new Damage(
                            pitDamageInfo,
                            new TopDown2DVector(pitCenter),
                            TopDown2DVector.Zero,
                            DamageOwner,
                            damageCollider,
                            1f,
                            default(Vector2));
                        healthUser.Health.TakeDamage(damage);
                    }
                }

                // Sent even when no damage was dealt.
                victim.SendMsg<DesertQuicksandPit.Notify.FellIntoQuicksand>(
                    new DesertQuicksandPit.Notify.FellIntoQuicksand { QuicksandPit = this });
            }
        }
    }

    /// @brief Notification messages this class sends out.
    public static class Notify
    {
        /// @brief A victim has fallen into the quicksand.
        public struct FellIntoQuicksand
        {
            /// @brief The pit the victim fell into.
            public DesertQuicksandPit QuicksandPit { get; set; }
        }
    }
}
