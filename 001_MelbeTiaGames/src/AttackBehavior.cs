/// <summary>
/// How an <see cref="Attack"/> plays out in the Fighter's attack states.
/// </summary>
public enum AttackBehavior
{
    /// <summary>One animation, then back to normal.</summary>
    Basic,

    /// <summary>Charges while the attack is held, and executes when it is released.</summary>
    ChargeRelease,

    /// <summary>Warm-up, a timed loop for the attack duration, then a stop.</summary>
    ThreePartDash,

    /// <summary>Warm-up, the attack animation repeated a random number of times, then a stop.</summary>
    Repeating,
}
