/*
 * Vends a pickup on every use, and is always usable with instant use. VendLoot plays an optional
 * sound on the root WorldObject, spawns a ProjectileSpawner at outputNode, and loads it with the
 * pickup's projectile prefab. It then starts spawning and invokes onVend. VendLoot is protected,
 * so subclasses can also call it.
 */
using MelbeTiaGames.StateMachine;
using MelbeTiaGames.Tools;
using UnityEngine;
using UnityEngine.Events;

public class VendingMachineInteractable : Interactable
{
    [Header("Vending Machine")]
    [NotNull]
    [SerializeField]
    [BackingFieldTooltip]
    private Node outputNode;

    [NotNull]
    [SerializeField]
    [BackingFieldTooltip]
    private PickupInfo pickupToVend;

    [SerializeField]
    [Tooltip("The SoundEffect to play when this machine vends its item.")]
    private SoundEffect vendSFX;

    [Tooltip("Unity Callback event when machine vends.")]
    [SerializeField]
    private UnityEvent onVend;

    public UnityEvent OnVend
    {
        get
        {
            return this.onVend;            
        }
    }

    /// <summary>
    /// The spawn point for vended pickups. NotNull marks it as required.
    /// </summary>
    protected Node OutputNode
    {
        get
        {
            return this.outputNode;
        }
    }

    #region Interactable Overrides
    protected override bool IsInstantUse
    {
        get
        {
            return true;
        }
    }
    #endregion

    #region Interactable overrides
    public override bool IsUsable()
    {
        return true;
    }

    /// <summary>
    /// The base step runs first and the vending follows, on every use.
    /// </summary>
    protected override void OnEnterUseInteractable()
    {
        base.OnEnterUseInteractable();
        this.VendLoot();
    }
    #endregion

    protected void VendLoot()
    {
        // Play a SFX on purchase.
        if (this.vendSFX != null)
        {
            WorldObject rootWorldObject = this.gameObject.GetRootWorldObject();
            if (rootWorldObject != null)
            {
                Singleton<SoundManager>.Instance.PlaySoundOn(this.vendSFX, rootWorldObject, NodeID.Root);
            }
        }

        var spawner = PatternSpawner<Projectile>.SpawnOn<ProjectileSpawner>(this.OutputNode.transform, DamageOwner.None);
        // The spin rate is picked between 180 and 360.
        spawner.RotationSpeedMinMax = new FloatBounds(180f, 360f);
        // The XY speed bounds are 0 to 0, so the pickup gets no sideways speed. Only the Z speed,
        // between 50 and 100, moves it.
        spawner.SpeedXYMinMax = new FloatBounds(0f, 0f);
        spawner.SpeedZMinMax = new FloatBounds(50f, 100f);
        spawner.ShotPattern = ApplicationManager.Instance.HeadingPatterns.Straight;
        
        // A missing prefab is only logged. Execution continues, and the array below is still built
        // from it.
        if (this.pickupToVend.ProjPrefab == null)
        {
            Debug.LogError(string.Format("Doodad {0} Can't vend pickup {1} because no Projectile prefab is specified in pickup.", this, this.pickupToVend));
        }

        spawner.AssignAmmo(new PickupProjectile[] { this.pickupToVend.ProjPrefab });

        spawner.StartSpawning();

        // Listeners are invoked after spawning has started.
        if (this.onVend != null)
        {
            this.onVend.Invoke();
        }
    }
}
