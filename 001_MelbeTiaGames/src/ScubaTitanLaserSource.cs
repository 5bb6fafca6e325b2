/*
 * Controls a sinkable laser emitter through a state machine nested under the doodad's Active
 * state. It plays the sink, unsink and attack animations, spawns a laser when shooting begins and
 * sends it Die when shooting stops. The laser heading is stored on PivotNode. RotateLaser and
 * ResetRotation tween that heading with DOTween, keeping no more than one tween running, and
 * Initialize records the heading that ResetRotation returns to. While a laser exists, LateUpdate
 * copies the titan sprite's sorting layer and order onto it every frame.
 */
using UnityEngine;
using DG.Tweening;
using MelbeTiaGames.Tools;
using MelbeTiaGames.StateMachine;

/// <summary>
/// Projectile laser that is fired from Scuba Titan.
/// </summary>
public partial class ScubaTitanLaserSource : Doodad
{
    //----- Message Definitions -----
    public static partial class Messages
    {
        /// <summary>
        /// SinkImmediately skips the Sink animation and goes straight to SunkenIdle.
        /// </summary>
        public struct Sink
        {
            public bool SinkImmediately { get; set; }
        }
    }

    private enum AnimID
    {
        Sink,
        SunkenIdle,
        UnSink,
        AttackWarmUp,
        AttackLoop,
        AttackStop
    }

    [Header("Scuba Titan Laser Source")]
    [SerializeField]
    [NotNull]
    [Tooltip("Reference to the prefab to use as the laser.")]
    public FXLaser LaserPrefab;

    [SerializeField]
    [NotNull]
    [Tooltip("The Node to use to spawn the laser from.")]
    public Node SpawnNode;

    [SerializeField]
    [Tooltip("The Node to use to pivot/rotate the laser.")]
    public Node PivotNode;

    /// <summary>
    /// Set only when Shoot is entered and cleared when Shoot is left. LateUpdate reads it for
    /// sorting.
    /// </summary>
    private FXLaser activeLaser;
    /// <summary>
    /// Holds the running rotation tween, or null. The OnKill callback nulls it, which also covers
    /// completion, since DOTween kills tweens on completion by default.
    /// </summary>
    private Tween rotationTween;
    private float initialFaceHeading;

    public float LaserFaceHeading
    {
        get { return this.PivotNode.FaceHeading; }
        private set { this.PivotNode.FaceHeading = value; }
    }

    public Vector2 LaserFaceDirection
    {
        get { return this.PivotNode.FaceDirection; }
    }

    public void RotateLaser(float degreesCCW, float duration)
    {
        // Kill(true) completes the old tween first, so the new rotation starts from the old
        // tween's end heading. For example, calling 90 halfway through an earlier 90 from 0 ends
        // at 180, not 135.
        if (this.rotationTween != null)
        {
            this.rotationTween.Kill(true);
        }

        this.rotationTween = 
            DOTween.To(
                () => this.LaserFaceHeading,
                (float f) => { this.LaserFaceHeading = f; },
                this.LaserFaceHeading + degreesCCW,
                duration);

        // A linear ease gives a constant turn rate; for example, 90 degrees over 2 seconds turns
        // 45 degrees per second.
        this.rotationTween.SetEase(Ease.Linear);
        // Clearing the field here stops the next call from killing a tween that has already ended.
        this.rotationTween.OnKill(() =>
            {
                this.rotationTween = null;
            });
    }

    public void ResetRotation(float duration = 0.0f)
    {
        if (this.rotationTween != null)
        {
            this.rotationTween.Kill(true);
        }
            
        // Bring it around the shortest way if user requests tweening, but just set if not.
        if (duration > 0.0f)
        {
            // DeltaAngle gives the signed shortest turn in the range -180 to 180. For example,
            // going from 350 to 10 returns 20, not -340.
            float deltaAngle = Mathf.DeltaAngle(this.LaserFaceHeading, this.initialFaceHeading);
            this.RotateLaser(deltaAngle, duration);
        }
        else
        {
            // With no duration, the heading jumps straight to the saved value and overwrites the
            // end value of the tween that was just completed.
            this.LaserFaceHeading = this.initialFaceHeading;
        }
    }

    protected override void Initialize()
    {
        base.Initialize();

        // Captured after base.Initialize, so the reset heading is whatever PivotNode holds at that
        // point.
        this.initialFaceHeading = this.LaserFaceHeading;
    }

    // Because we are spawning the laser, we need to manually match its sorting renderers etc. with the Scuba Titan's
    // sprite renderers, otherwise the laser will end up behind the Scuba Titan's depth chamber.
    protected void LateUpdate()
    {
        if (this.activeLaser != null)
        {
            // Both renderers are looked up every frame rather than cached, so the laser follows
            // any change to the titan's sorting for as long as it exists.
            SpriteRenderer titanSpriteRenderer = this.GetSpritesContainer().GetExpectedComponentInChildren<SpriteRenderer>(true);
            Renderer laserRenderer = this.activeLaser.GetExpectedComponentInChildren<Renderer>(true);

            laserRenderer.sortingLayerID = titanSpriteRenderer.sortingLayerID;
            laserRenderer.sortingOrder = titanSpriteRenderer.sortingOrder;
        }
    }

    protected class ScubaTitanLaserSourceStateMachine : DoodadStateMachine 
    {
        protected class Active : DoodadStateMachine.Active
        {
            // React to Sink message
            private static new void Handle(StateMachine.Instance instance, Messages.Sink msg)
            {
                if (msg.SinkImmediately)
                {
                    StateMachine.ChangeState<SunkenIdle>(instance);
                }
                else
                {
                    StateMachine.ChangeState<Sinking>(instance);
                }
            }

            // React to WarmUpLaser message
            private static new void Handle(StateMachine.Instance instance, Messages.WarmUpLaser msg)
            {
                // Handled at the Active level, so it also applies from the sub states that do not
                // handle WarmUpLaser themselves.
                StateMachine.ChangeState<Attacking>(instance);
            }
                
            protected class Sinking : StateMachine.State
            {
                private static new void Enter(StateMachine.Instance instance)
                {
                    ScubaTitanLaserSource user = (ScubaTitanLaserSource)instance.User;
                    user.PlayAnim(AnimID.Sink);
                }

                // Wait for the Sink to complete before playing idle loop.
                private static new void Handle(StateMachine.Instance instance, CommonMessages.AnimationCompleted msg)
                {
                    // Sinking ends only through AnimationCompleted or through a message handled by
                    // Active.
                    StateMachine.ChangeState<SunkenIdle>(instance);
                }
            }

            protected class SunkenIdle : StateMachine.State
            {
                private static new void Enter(StateMachine.Instance instance)
                {
                    ScubaTitanLaserSource user = (ScubaTitanLaserSource)instance.User;
                    user.PlayAnim(AnimID.SunkenIdle);

                    // Once it is sunk, we can disable its shadow.
                    user.SetCollisionEnabled(false);
                    user.SetShadowEnabled(false);
                }

                private static new void Exit(StateMachine.Instance instance)
                {
                    ScubaTitanLaserSource user = (ScubaTitanLaserSource)instance.User;
                    // Collision and shadow are restored on every way out of SunkenIdle, not only
                    // through UnSink.
                    user.SetCollisionEnabled(true);
                    user.SetShadowEnabled(true);
                }

                // React to UnSink message
                private static new void Handle(StateMachine.Instance instance, Messages.UnSink msg)
                {
                    StateMachine.ChangeState<UnSinking>(instance);
                }
            }

            protected class UnSinking : StateMachine.State
            {
                private static new void Enter(StateMachine.Instance instance)
                {
                    ScubaTitanLaserSource user = (ScubaTitanLaserSource)instance.User;
                    user.PlayAnim(AnimID.UnSink);
                }

                // React to the anim completing.
                private static new void Handle(StateMachine.Instance instance, CommonMessages.AnimationCompleted msg)
                {
                    StateMachine.ChangeState<Idle>(instance);
                }
            }

            /// <summary>
            /// Parent state of the attack sequence. Enter immediately picks WarmUp, and the
            /// sequence then runs Shoot on ShootLaser, CoolDown on StopLaser, and Idle once the
            /// stop animation ends.
            /// </summary>
            protected class Attacking : StateMachine.State
            {
                private static new void Enter(StateMachine.Instance instance)
                {
                    StateMachine.ChangeState<WarmUp>(instance);
                }
                    
                protected class WarmUp : StateMachine.State
                {
                    private static new void Enter(StateMachine.Instance instance)
                    {
                        ScubaTitanLaserSource user = (ScubaTitanLaserSource)instance.User;
                        user.PlayAnim(AnimID.AttackWarmUp);
                    }

                    /// <summary>
                    /// Ignores the end of the warm-up animation, so WarmUp holds until a ShootLaser
                    /// message arrives.
                    /// </summary>
                    private static new void Handle(StateMachine.Instance instance, CommonMessages.AnimationCompleted msg)
                    {
                    }

                    // React to the main attack begin.
                    private static new void Handle(StateMachine.Instance instance, Messages.ShootLaser msg)
                    {
                        StateMachine.ChangeState<Shoot>(instance);
                    }
                }

                protected class Shoot : StateMachine.State
                {
                    private static new void Enter(StateMachine.Instance instance)
                    {
                        ScubaTitanLaserSource user = (ScubaTitanLaserSource)instance.User;
                        user.PlayAnim(AnimID.AttackLoop);

                        // Spawn a Laser
                        if (user.activeLaser == null)
                        {
                            // The laser is spawned at SpawnNode's position and then attached to
                            // SpawnNode.
                            user.activeLaser = WorldObject.Spawn2D<FXLaser>(user.LaserPrefab, user.SpawnNode.TopDownPosition, -90.0f);
                            user.activeLaser.AttachTo(user.SpawnNode, false, false);
                        }
                    }

                    private static new void Exit(StateMachine.Instance instance)
                    {
                        ScubaTitanLaserSource user = (ScubaTitanLaserSource)instance.User;
                        // Sends Die to the laser and drops the reference on any exit from Shoot,
                        // which also ends LateUpdate's sorting copy.
                        if (user.activeLaser != null)
                        {
                            user.activeLaser.SendMsg(new FX.Messages.Die());
                            user.activeLaser = null;
                        }
                    }

                    // React to the StopLaser message
                    private static new void Handle(StateMachine.Instance instance, Messages.StopLaser msg)
                    {
                        StateMachine.ChangeState<CoolDown>(instance);
                    }
                }

                protected class CoolDown : StateMachine.State
                {
                    private static new void Enter(StateMachine.Instance instance)
                    {
                        ScubaTitanLaserSource user = (ScubaTitanLaserSource)instance.User;
                        user.PlayAnim(AnimID.AttackStop);

                    }
                        
                    // React to the anim completing.
                    private static new void Handle(StateMachine.Instance instance, CommonMessages.AnimationCompleted msg)
                    {
                        StateMachine.ChangeState<Idle>(instance);
                    }
                }
            }
        }
    }
}
