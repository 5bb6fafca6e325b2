using System;
using UnityEngine;

/// <summary>
/// Data asset describing a kind of damage: how much, how hard it pushes, the reaction it asks for
/// and what it is made of. Each <see cref="Damage"/> works on its own copy, so handlers may change
/// the copy without touching the asset.
/// </summary>
[CreateAssetMenu(menuName = "Damage Info")]
public class DamageInfo : ScriptableObject
{
    /// <summary>
    /// Reactions a hit can ask for. Flags, so a Fighter can list the ones it is able to play.
    /// </summary>
    [Flags]
    public enum HitReaction
    {
        None = 0,
        Flinch = 1 << 0,
        Stumble = 1 << 1,
        Knockback = 1 << 2,
        Stun = 1 << 3,
    }

    /// <summary>
    /// How the damage is delivered. Flags, so stat modifiers can name several.
    /// </summary>
    [Flags]
    public enum DamageMethod
    {
        None = 0,
        Melee = 1 << 0,
        GroundSlam = 1 << 1,
    }

    /// <summary>
    /// What the damage is made of. Flags, so stat modifiers can name several.
    /// </summary>
    [Flags]
    public enum DamageElement
    {
        None = 0,
        Explosive = 1 << 0,
    }

    /// <summary>
    /// What dealt the damage. Flags, so stat modifiers can name several.
    /// </summary>
    [Flags]
    public enum DamageSource
    {
        None = 0,
        Hammer = 1 << 0,
        Gadget = 1 << 1,
    }

    [SerializeField]
    [Tooltip("Health points taken. A negative amount heals, as pickups use it.")]
    private float amount;

    [SerializeField]
    [Tooltip("Force of the push given to what is hit.")]
    private float defaultForce;

    [SerializeField]
    [Tooltip("The reaction the victim should play.")]
    private HitReaction reaction;

    [SerializeField]
    private DamageMethod method;

    [SerializeField]
    private DamageElement element;

    [SerializeField]
    private DamageSource source;

    [SerializeField]
    [Tooltip("Lets the damage hurt the object named as its owner.")]
    private bool allowDamageToOwner;

    [SerializeField]
    [Tooltip("Lets the damage hurt members of the owner's team.")]
    private bool allowFriendlyFire;

    [SerializeField]
    [Tooltip("Lets the damage pass through the short invulnerability that follows a hit.")]
    private bool ignoreInvulnerability;

    public float Amount { get { return this.amount; } set { this.amount = value; } }

    public float DefaultForce { get { return this.defaultForce; } set { this.defaultForce = value; } }

    public HitReaction Reaction { get { return this.reaction; } set { this.reaction = value; } }

    public DamageMethod Method { get { return this.method; } set { this.method = value; } }

    public DamageElement Element { get { return this.element; } set { this.element = value; } }

    public DamageSource Source { get { return this.source; } set { this.source = value; } }

    public bool AllowDamageToOwner { get { return this.allowDamageToOwner; } set { this.allowDamageToOwner = value; } }

    public bool AllowFriendlyFire { get { return this.allowFriendlyFire; } set { this.allowFriendlyFire = value; } }

    public bool IgnoreInvulnerability { get { return this.ignoreInvulnerability; } set { this.ignoreInvulnerability = value; } }
}
