/*
 * Stores the settings a Health is built from, as serialized fields edited in the Unity inspector
 * and read or written through plain properties. Each setter writes straight to its backing field,
 * so every object holding this asset sees the change at once.
 */
using UnityEngine;

/// <summary>
/// Data asset setting up a <see cref="Health"/>: its points, the invulnerability after a hurting
/// hit and the kinds of damage it ignores.
/// </summary>
[CreateAssetMenu(menuName = "Health Config")]
public class HealthConfig : ScriptableObject
{
    /// <summary>
    /// The default of 1 applies to a newly created asset; nothing in this class clamps the value,
    /// so zero or a negative value passes through unchanged.
    /// </summary>
    [SerializeField]
    [Tooltip("Health points when full.")]
    private int maxHealth = 1;

    [SerializeField]
    [Tooltip("Names the kind of object, e.g. for counting kills per kind of enemy.")]
    private string healthUserID;

    [SerializeField]
    [Tooltip("Seconds after a hurting hit during which further hits are denied.")]
    private float hitInvulnerabilityDuration;

    [SerializeField]
    [Tooltip("Damage methods that never hurt.")]
    private DamageInfo.DamageMethod immuneMethods;

    [SerializeField]
    [Tooltip("Damage elements that never hurt.")]
    private DamageInfo.DamageElement immuneElements;

    [SerializeField]
    [Tooltip("Damage sources that never hurt.")]
    private DamageInfo.DamageSource immuneSources;

    /// <summary>
    /// None of these setters checks or converts its value.
    /// </summary>
    public int MaxHealth { get { return this.maxHealth; } set { this.maxHealth = value; } }

    public string HealthUserID { get { return this.healthUserID; } set { this.healthUserID = value; } }

    public float HitInvulnerabilityDuration { get { return this.hitInvulnerabilityDuration; } set { this.hitInvulnerabilityDuration = value; } }

    public DamageInfo.DamageMethod ImmuneMethods { get { return this.immuneMethods; } set { this.immuneMethods = value; } }

    public DamageInfo.DamageElement ImmuneElements { get { return this.immuneElements; } set { this.immuneElements = value; } }

    public DamageInfo.DamageSource ImmuneSources { get { return this.immuneSources; } set { this.immuneSources = value; } }
}
