/*
 * Makes a hovering enemy with a proximity trigger that stays disabled until the Spawning state
 * exits. When anything enters the trigger, it sends StartExplodeSequence, which switches to
 * PreExplode. PreExplode keeps the pod moving while its animation plays, then spawns the explosion
 * AOE and sends Die with DestroyImmediately set. Destroying.Enter spawns a water tile on the
 * ground below the root only when IsDestroyingImmediately is false.
 */
using MelbeTiaGames.StateMachine;
using MelbeTiaGames.Tools;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// The steam pod is a hovering enemy that explodes when something gets too close, and leaves a water tile behind when killed.
/// </summary>
public partial class SteamPod : HoveringFighter
{
    [Header("Steam Pod")]
    [SerializeField]
    [Tooltip("The AOE prefab to spawn when this SteamPod explodes due to time/proximity.")]
    private AOE explosionAOEPrefab;

    [SerializeField]
    [Tooltip("The (HACK) Water tile to spawn on the ground when this SteamPod is killed.")]
    private GameObject hackWaterTilePrefab;

    /// <summary>
    /// This trigger is used to arm for explosion (if the player gets too close).
    /// </summary>
    private Trigger explodeTrigger;

    /// <summary>
    /// The trigger's own collider, toggled directly so the trigger can be kept off during spawning.
    /// </summary>
    private Collider2D explodeTriggerCollider;

    protected enum AnimID
    {
        PreExplode
    }

    protected override void Initialize()
    {
        base.Initialize();

        this.explodeTrigger = this.GetExpectedComponentInChildren<Trigger>(false);
        this.explodeTriggerCollider = this.explodeTrigger.gameObject.GetExpectedComponent<Collider2D>();
        // Kept disabled so nothing can set off the pod before it finishes spawning.
        this.explodeTriggerCollider.enabled = false;
    }

    protected override void LateInitialize()
    {
        base.LateInitialize();
    }

    private void InitializeTouchTrigger()
    {
        // Both the listener and the collider are switched on here, when Spawning exits.
        this.explodeTrigger.EnterEvent.AddListener(this.OnExplodeTriggerEnter);
        this.explodeTriggerCollider.enabled = true;
    }

    private void OnExplodeTriggerEnter(Collider2D otherCollider)
    {
        this.SendMsg(new Messages.StartExplodeSequence());
    }

    protected class SteamPodStateMachine : HoveringFighterStateMachine
    {
        private static void Handle(StateMachine.Instance instance, Messages.StartExplodeSequence msg)
        {
            // Any StartExplodeSequence that reaches this handler moves the pod to PreExplode,
            // which then plays the animation that ends in the explosion.
            StateMachine.ChangeState<PreExplode>(instance);
        }

        private static void Handle(StateMachine.Instance instance, SteamPod.Messages.SpawnWaterTile msg)
        {
            var me = (SteamPod)instance.User;

            // The tile goes on the ground point below the root, not at the pod's hover position.
            var groundPosition = me.Root.GetGroundPointBelowNode();
            GameObject.Instantiate(me.hackWaterTilePrefab.gameObject, groundPosition.WorldSpaceVector, Quaternion.identity);
        }

        protected class Spawning : CharacterStateMachine.Spawning
        {
            private static new void Exit(StateMachine.Instance instance)
            {
                var me = (SteamPod)instance.User;
                // Arms the proximity trigger only once spawning is done.
                me.InitializeTouchTrigger();
            }
        }

        protected class PreExplode : StateMachine.State
        {
            private static void Enter(StateMachine.Instance instance)
            {
                var me = (SteamPod)instance.User;
                me.PlayAnim(AnimID.PreExplode);
            }

            private static void Handle(StateMachine.Instance instance, CommonMessages.Update msg)
            {
                var me = (SteamPod)instance.User;

                // The pod keeps updating its speed and facing during the pre-explode animation, so
                // it goes on moving while it winds up.
                me.UpdateSpeed();
                me.UpdateMoveAndFaceDirections(MoveStyle.FaceInMoveDirection);

                // Passes Update on so later handlers still receive it.
                StateNextHandler(instance, ref msg);
            }

            private static void Handle(StateMachine.Instance instance, CommonMessages.AnimationCompleted msg)
            {
                var me = (SteamPod)instance.User;

                // Spawn the AOE and Die.
                AOE.Spawn(me.explosionAOEPrefab, me.Root.TopDownPosition, new DamageOwner(me));
                // DestroyImmediately is set here, and Destroying.Enter skips the water tile when
                // IsDestroyingImmediately is true.
                me.SendMsg(new Character.Messages.Die() { DestroyImmediately = true });
            }
        }

        protected class Destroying : CharacterStateMachine.Destroying
        {
            private static new void Enter(StateMachine.Instance instance)
            {
                var me = (SteamPod)instance.User;
                // Only destruction that is not immediate leaves a water tile.
                if (!me.IsDestroyingImmediately)
                {
                    me.SendMsg(new Messages.SpawnWaterTile());
                }
            }
        }
    }
}
