/*
 * Shared base for items that fire projectiles. While equipped, each update rotates the gun sprite
 * to the owner's facing heading, and LateUpdate re-sorts the gun and its attached FX in front of
 * or behind the owner's sprite based on facing. Entering Execute calls Fire, which plays the fire
 * sound at the fire node and then goes through the virtual SpawnProjectile and
 * BuildProjectileConfig hooks that subclasses override. The damage owner given to each projectile
 * is resolved in LateInitialize.
 */
using System.Collections.Generic;
using DG.Tweening;
using MelbeTiaGames.StateMachine;
using MelbeTiaGames.Tools;
using UnityEngine;

public abstract class Gun : Item
{
    /// <summary>
    /// Facings for which the gun draws behind its owner; subclasses can supply their own set
    /// through DirectionsToSortBehind.
    /// </summary>
    private static readonly HashSet<BlendDirection> directionsToSortBehind = new HashSet<BlendDirection>
    {
        BlendDirection.Up,
        BlendDirection.UpRight,
        BlendDirection.UpLeft
    };

    [Header("Gun")]
    [SerializeField]
    [BackingFieldTooltip]
    private Projectile projectile;

    [SerializeField]
    [Tooltip("The SoundEffect to play when this Gun is fired.")]
    private SoundEffect fireSFX;

    [NotNull]
    [SerializeField]
    [Tooltip("The RotatingSprite this gun controls. Used to rotate the gun pixel perfectly.")]
    private RotatingSprite rotatingSprite;

    private DamageOwner damageOwner;

    protected Projectile Projectile => this.projectile;

    protected virtual HashSet<BlendDirection> DirectionsToSortBehind => Gun.directionsToSortBehind;

    protected virtual Node FireNode => this.Root.FindNodeByID(this.CurrentUseConfig.ExecuteStageConfig.ItemConfig.StageFXNode);

    protected SoundInstance ActiveFireSFX { get; private set; }

    public abstract float CurrentChargePercentage { get; }

    protected override void LateInitialize()
    {
        base.LateInitialize();
        var character = this.Root.GetComponentInParent<Character>();
        if (character != null)
        {
            // Projectiles credit their damage to the character found above the root; with no
            // character, DamageOwner.None is used instead.
            this.damageOwner = new DamageOwner(character);
        }
        else
        {
            this.damageOwner = DamageOwner.None;
        }
    }

    protected override void Reset()
    {
        base.Reset();
        // Refills the required RotatingSprite reference from the first one found among the
        // children.
        this.rotatingSprite = this.GetComponentInChildren<RotatingSprite>();
    }

    protected Projectile Fire()
    {
        if (this.fireSFX != null)
        {
            // The sound handle is kept in ActiveFireSFX so subclasses can reach the playing
            // instance; with no fireSFX the previous handle is left as is.
            this.ActiveFireSFX = Singleton<SoundManager>.Instance.PlaySoundAt(this.fireSFX, this.FireNode.TopDownPosition);
        }

        return this.SpawnProjectile();
    }

    protected virtual Projectile SpawnProjectile()
    {
        TopDown2DVector firePos = this.FireNode.TopDownPosition;

        // Built through the virtual hook so subclass adjustments, such as speed scaling, are in
        // place before the projectile spawns.
        var projectileConfig = this.BuildProjectileConfig();

        return Projectile.Spawn(this.Projectile, firePos, projectileConfig, this.damageOwner.WorldObject.gameObject);
    }

    protected virtual global::Projectile.Configuration BuildProjectileConfig()
    {
        var projectileConfig = new Projectile.Configuration
        {
            ControllerConfig = this.Projectile.InitialControllerConfig,
            DamageOwner = this.damageOwner,
            MoveDirection = this.Owner.Root.FaceDirection,
        };

        // The face heading is derived from the move direction so the projectile's facing matches
        // its travel direction.
        projectileConfig.FaceHeading = Vector2Utilities.GetHeadingFromDirection(projectileConfig.MoveDirection);

        return projectileConfig;
    }

    protected void LateUpdate()
    {
        this.FixSpriteSorting();
    }

    // Fixes the game objects' renderer attached to the root of the character this gun is attached
    // so that the gun's sorting order makes sense.
    private void FixSpriteSorting()
    {
        var characterRenderer = this.Owner.GetComponentInChildren<SpriteRenderer>();
        var gunRenderer = this.gameObject.GetComponentInChildren<SpriteRenderer>();
        bool shouldSortBehind = this.DirectionsToSortBehind.Contains(this.CurrentFacingBlend);
        // E.g. an owner at order 5 facing Up gives the gun 4 and its FX 3; other facings give the
        // gun 6 and its FX 7.
        int targetOrder = shouldSortBehind ? 
            characterRenderer.sortingOrder - 1 : 
            characterRenderer.sortingOrder + 1;
        gunRenderer.sortingOrder = targetOrder;

        // Also sort all FX attached to this gun.
        var weaponFX = this.gameObject.GetComponentsInChildrenPooled<FX>();
        foreach (var fx in weaponFX)
        {
            fx.GetComponentInChildren<Renderer>().sortingOrder = shouldSortBehind ? targetOrder - 1 : targetOrder + 1;
        }

        // The list comes from a pool, so it is returned after the loop and must not be used
        // afterward.
        ListPool.Free(weaponFX);
    }

    protected class GunStateMachine : Item.ItemStateMachine
    {
        protected class Equipped : Item.ItemStateMachine.Equipped
        {
            private static void Handle(StateMachine.Instance instance, CommonMessages.Update msg)
            {
                var gun = instance.User as Gun;
                // FaceHeading is in degrees and SetRotation takes radians; the message is then
                // forwarded so the base equipped handling still runs.
                gun.rotatingSprite.SetRotation(((float)gun.Root.FaceHeading * Mathf.Deg2Rad), gun.FacingBlendType);
                StateMachine.StateNextHandler(instance, ref msg);
            }

            protected class Execute : Item.ItemStateMachine.Equipped.Execute
            {
                private static void Enter(StateMachine.Instance instance)
                {
                    var gun = (Gun)instance.User;
                    gun.Fire();
                }
            }
        }
    }
}
