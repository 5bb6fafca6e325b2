using MelbeTiaGames.Tools;
using UnityEngine;

/// <summary>
/// The data that defines a Pickup. This is basically used to construct a pup (because Pickup and FX are in fairly
/// close lock-step. It should easily be possible to copy-construct a new Pickup most of the time.
/// </summary>
public abstract class PickupInfo : ScriptableObject
{
    /// <summary>
    /// Projectile to spawn that will flip through the air with the pu attached.
    /// </summary>
    [Header("Pickup Info")]
    [SerializeField]
    [BackingFieldTooltip]
    private PickupProjectile projPrefab;

    /// <summary>
    /// Animation, shadow and FX references are copied onto the Pickup by Pickup.Setup.
    /// </summary>
    [SerializeField]
    private AnimTemplate animTemplate;

    [SerializeField]
    private Sprite shadowSprite;

    [SerializeField]
    private FX pickupIdleFX;

    [SerializeField]
    private FX acquireFX;

    [SerializeField]
    private FX pickupDieFX;

    /// <summary>
    /// If true, then this PU is automatically given to the recipient.
    /// </summary>
    [SerializeField]
    private bool autoAcquire;

    /// <summary>
    /// If true, then this PU is accquired immediately, rather than lerped.
    /// </summary>
    [SerializeField]
    private bool skipLerp;

    /// <summary>
    /// Values of zero or less mean the pickup never expires and never gets a flicker component.
    /// </summary>
    [SerializeField]
    [Tooltip("Number of seconds that the pickup should exist before it expires and is destroyed.")]
    private float lifetimeOverride;

    public PickupProjectile ProjPrefab
    {
        get { return this.projPrefab; }
    }

    public AnimTemplate AnimTemplate
    {
        get { return this.animTemplate; }
    }

    public Sprite ShadowSprite
    {
        get { return this.shadowSprite; }
    }

    public FX AcquireFX
    {
        get { return this.acquireFX; }
    }

    public FX PickupIdleFX
    {
        get { return this.pickupIdleFX; }
    }

    public FX PickupDieFX
    {
        get { return this.pickupDieFX; }
    }

    public bool AutoAcquire
    {
        get { return this.autoAcquire; }
    }

    public bool SkipLerp
    {
        get { return this.skipLerp; }
    }

    public float LifetimeOverride
    {
        get { return this.lifetimeOverride; }
    }

    /// <summary>
    /// Decides whether a touching collider may begin acquiring the pickup.
    /// </summary>
    public abstract bool IsTouchColliderValid(Collider2D other);

    /// <summary>
    /// Gives the pickup's contents to the recipient once the pickup has been acquired.
    /// </summary>
    public abstract void GiveToObject(GameObject recipient);

    protected bool IsCompanionAbleToPickup()
    {
        // Assumes the primary player exists and has a Hero with an InventoryUser. Unlike
        // IsRecipientCompanion, it has no null checks.
        Hero hero = Player.Primary.PlayerObject.GetComponent<Hero>();

        // Companions can pick up only when the hero has gear that enables it.
        return hero.GetComponent<InventoryUser>().Inventory.HasGearThatEnablesFunctionality(
            GearAttribute.GearEnabledFunctionality.CompanionPickups);
    }

    protected bool IsRecipientCompanion(GameObject recipient)
    {
        Hero hero = Player.Primary.PlayerObject.GetComponent<Hero>();
        // False whenever there is no hero or no companion, so it is safe to call before a
        // companion spawns.
        return hero != null && hero.Companion != null && recipient == hero.Companion.gameObject;
    }
}
