/*
 * Makes a fighter whose dash attack is a stampede. WarmUp starts a 0.5 timer that spawns a
 * stampede arrow FX on the root and removes it when warm-up ends. Execute sets isStampeding, makes
 * the boar unpushable and starts a looping stampede sound. While the flag is set,
 * OnCollisionEnter2D turns a hit on any non-trigger, non-character object into a knockback damage
 * message sent to the boar itself. Moving plays a walking loop. Moving and Execute share the
 * activeMovementSFX slot, and each stops its own sound on exit.
 */
using MelbeTiaGames.StateMachine;
using MelbeTiaGames.Tools;
using UnityEngine;

/// <summary>
/// A "miniboss" enemy of the BioFighter minigame. 
/// There can be multiple boars of this particular boar type in any given area. 
/// </summary>
public class WildBoar : Fighter
{
    [Header("WildBoar")]
    [SerializeField]
    [Tooltip("The stampede arrow FX prefab to spawn when stampeding.")]
    private FX stampedeArrowFXPrefab;

    [SerializeField]
    [Tooltip("The loot to drop for the BioLab Master Evacuee quest.")]
    private LootInfo questLootInfo;

    [SerializeField]
    [Tooltip("The SoundEffect to play while walking (needs to be in script to turn it off).")]
    private SoundEffect walkLoopSFX;

    [SerializeField]
    [Tooltip("The SoundEffect to play for the looping portion of the Stampede attack (needs to be in script to turn it off).")]
    private SoundEffect stampedeLoopSFX;

    /// <summary>
    /// True only between Execute.Enter and Execute.Exit. OnCollisionEnter2D ignores every collision
    /// while it is false.
    /// </summary>
    private bool isStampeding;
    /// <summary>
    /// At most one arrow exists at a time. It is null whenever no arrow is alive.
    /// </summary>
    private FX stampedeArrowInstance;

    // Temp array for holding contacts from collisions
    private ContactPoint2D[] lastStampedeContactPoint;

    /// <summary>
    /// Holds the walking or stampede loop, whichever state started it, so that state's Exit can
    /// stop it.
    /// </summary>
    private SoundInstance activeMovementSFX;

    protected enum AttackAnimID
    {
        StampedeWarmUp,
        StampedeLoop,
        StampedeStop
    }

    protected static class TimerIDs
    {
        /// <summary>
        /// Compared against TimerCompleted.TimerId so WarmUp reacts only to its own timer.
        /// </summary>
        public const string SpawnStampedeArrow = "SpawnStampedeArrow";
    }

    protected class WildBoarStateMachine : FighterStateMachine
    {
        protected class Moving : FighterStateMachine.Moving
        {
            private static void Enter(StateMachine.Instance instance)
            {
                var me = (WildBoar)instance.User;
                // Starts the walking loop when Moving is entered. Moving.Exit stops it.
                me.activeMovementSFX = SoundManager.Instance.PlaySoundOn(me.walkLoopSFX, me, NodeID.Root);
            }

            private static void Exit(StateMachine.Instance instance)
            {
                var me = (WildBoar)instance.User;
                // Stops the walking loop only if one is playing, then clears the slot so Execute
                // can store its stampede loop.
                if (me.activeMovementSFX != null)
                {
                    me.activeMovementSFX.Stop();
                    me.activeMovementSFX = null;
                }
            }
        }

        protected class Attacking : FighterStateMachine.Attacking
        {
            protected class ThreePartDash : FighterStateMachine.Attacking.ThreePartDash
            {
                protected class WarmUp : FighterStateMachine.Attacking.ThreePartDash.WarmUp
                {
                    private static void Enter(StateMachine.Instance instance)
                    {
                        var wildBoar = (WildBoar)instance.User;

                        // The arrow appears 0.5 after the warm-up starts, not at once.
                        wildBoar.Timers.StartTimer(TimerIDs.SpawnStampedeArrow, 0.5f);
                    }

                    private static void Handle(StateMachine.Instance instance, CommonMessages.TimerCompleted msg)
                    {
                        if (msg.TimerId == TimerIDs.SpawnStampedeArrow)
                        {
                            var wildBoar = (WildBoar)instance.User;
                            wildBoar.SpawnStampedeArrow();
                        }
                        else
                        {
                            // Timers this state does not own are passed on to later handlers.
                            StateNextHandler(instance, ref msg);
                        }
                    }

                    private static void Exit(StateMachine.Instance instance)
                    {
                        var wildBoar = (WildBoar)instance.User;
                        // Runs whether or not the timer fired. DestroyStampedeArrow does nothing
                        // when no arrow exists.
                        wildBoar.DestroyStampedeArrow();
                    }
                }

                protected class Execute : FighterStateMachine.Attacking.ThreePartDash.Execute
                {
                    private static void Enter(StateMachine.Instance instance)
                    {
                        var wildBoar = (WildBoar)instance.User;
                        wildBoar.isStampeding = true;

                        // Make boar immovable while attacking so player hits do not push him.
                        wildBoar.BipedController.IsPushable = false;
                        // Execute.Exit stops this stampede loop and clears the slot.
                        wildBoar.activeMovementSFX = SoundManager.Instance.PlaySoundOn(
                            wildBoar.stampedeLoopSFX, 
                            wildBoar,
                            NodeID.Root);
                    }

                    private static void Exit(StateMachine.Instance instance)
                    {
                        var wildBoar = (WildBoar)instance.User;
                        // Clearing the flag ends collision damage as soon as the stampede stops.
                        wildBoar.isStampeding = false;
                        wildBoar.BipedController.IsPushable = true;

                        if (wildBoar.activeMovementSFX != null)
                        {
                            wildBoar.activeMovementSFX.Stop();
                            wildBoar.activeMovementSFX = null;
                        }
                    }
                }
            }
        }
    }

    protected override void Initialize()
    {
        base.Initialize();

        // Allocated once here so each collision reuses the same buffer.
        this.lastStampedeContactPoint = new ContactPoint2D[1];
    }

    private void OnCollisionEnter2D(Collision2D collision2D)
    {
        if (!this.isStampeding)
        {
            return;
        }

        // Trigger colliders never count as something the boar ran into.
        if (collision2D.collider.isTrigger)
        {
            return;
        }

        // Walk up the object heirarchy to find an object with this character, if any. 
        GameObject collidedObject = collision2D.collider.GetMasterGameObject();

        // Ignore collisions with characters.
        if (collidedObject != null && collidedObject.GetComponent<Character>() != null)
        {
            // Running into a character does nothing here. Only walls and other non-character
            // objects knock the boar back.
            return;
        }

        // Create damage through a DamageInfo
        var damageInfo = ScriptableObject.CreateInstance<DamageInfo>();
        damageInfo.Reaction = DamageInfo.HitReaction.Knockback;
        damageInfo.Method = DamageInfo.DamageMethod.Melee;
        // A knockback hit by melee with a default force of 1200.
        damageInfo.DefaultForce = 1200f;

        // Put together the attack data 
        collision2D.GetContacts(this.lastStampedeContactPoint);

        var point = this.lastStampedeContactPoint[0].point;
        // The contact point gets the root's game height as its height, so the hit sits at the
        // boar's own height.
        var hitPoint = new TopDown2DVector(point, this.Root.TopDownPosition.GameHeight);
        // The hit points against the boar's travel: moving along (1, 0) gives an incoming
        // direction of (-1, 0), which pushes it back the way it came.
        var incomingDirection = new TopDown2DVector(-this.BipedController.MoveDirection);

        // Pitch this slightly upwards from the ground.
        incomingDirection.PitchUp(60f);
        var damage = new Damage(
            damageInfo,
            hitPoint,
            incomingDirection,
            DamageOwner.None);

        // Knock the boar itself back off whatever it ran into.
        this.SendMsg(new Health.Notify.DamageReceived() { ReceivedDamage = damage });
    }

    private void SpawnStampedeArrow()
    {
        // Spawns only when a prefab is set and no arrow exists, so repeated calls never make a
        // second one.
        if (this.stampedeArrowFXPrefab != null && this.stampedeArrowInstance == null)
        {
            this.stampedeArrowInstance = WorldObject.Spawn2D(this.stampedeArrowFXPrefab, this.Root.TopDownPosition);
            // Attached to the root so the arrow follows the boar.
            this.stampedeArrowInstance.AttachTo(this.Root);
        }
    }

    private void DestroyStampedeArrow()
    {
        if (this.stampedeArrowInstance != null)
        {
            // Detaches the arrow before sending Die without DestroyImmediately, so it dies apart
            // from the boar. The reference is then cleared so another arrow can be spawned.
            this.stampedeArrowInstance.Detach();
            this.stampedeArrowInstance.SendMsg(new FX.Messages.Die() { DestroyImmediately = false });
            this.stampedeArrowInstance = null;
        }
    }
}
