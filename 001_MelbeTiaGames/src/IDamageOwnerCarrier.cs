/// <summary>
/// An object that deals damage on behalf of another, such as a projectile or an area of effect.
/// </summary>
public interface IDamageOwnerCarrier
{
    DamageOwner DamageOwner { get; set; }
}
