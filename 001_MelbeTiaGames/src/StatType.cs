/// <summary>
/// Stats that buffs and gear can modify through a <see cref="StatDescriptor"/>.
/// </summary>
public enum StatType
{
    MoveSpeed,
    DamageIn,
    DamageOut,
    ProtectionLevel,
    FreezeLevel,
}
