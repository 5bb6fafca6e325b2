using UnityEngine;

public class WidgetSpreadBurstProjectile : PlasmaGunProjectile
{
    // Widget's projectile will always be maxed charge
    protected override void Initialize()
    {
        // The charge level is set before base.Initialize so that the base setup sees the maxed
        // charge.
        this.ChargeLevel = 3;

        base.Initialize();
    }
}
