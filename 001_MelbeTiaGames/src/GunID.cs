/// <summary>
/// The guns the item library can look up by name.
/// </summary>
public enum GunID
{
    PeaShooters,
    LightningGun,
    PlasmaGun
}
