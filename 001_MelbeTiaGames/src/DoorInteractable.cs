using UnityEngine;
using UnityEngine.Serialization;
using Prime31;
using MelbeTiaGames.StateMachine;
using System.Collections.Generic;
using DG.Tweening;
using MelbeTiaGames.Tools;
using System.Linq;
using MelbeTiaGames;

/// <summary>
/// Represents a Portal and corresponding WorldObject that the Hero interacts with to walk through a door.
/// </summary>
[RequireComponent(typeof(Portal))]
public partial class DoorInteractable : Interactable
{
    [Header("DoorInteractable Config")]
    [NotNull]
    [SerializeField]
    [Tooltip("The point the user will walk towards when entering this door.")]
    private Node enterWalkPoint;

    [NotNull]
    [SerializeField]
    [Tooltip("The point the user will walk towards after exiting from this door.")]
    private Node exitWalkPoint;

    [SerializeField]
    [Tooltip("Any number of points the user will use if she can't get to the exitwalkPoint.")]
    private Node[] fallbackWalkPoints;

    [SerializeField]
    [Tooltip("Set to true if the exit door should already be open when the player gets ported there.")]
    [FormerlySerializedAs("exitDoorOpensBeforeShown")]
    private bool isDoorOpenWhenEntering = false;

    [SerializeField]
    [Tooltip("The animation to use for the hero while approaching.")]
    private HeroApproachAnimation approachAnimation = HeroApproachAnimation.Walk;

    [SerializeField]
    [Tooltip("Some doors in the demo don't hide the user effectively. Set this flag to hide her after a time")]
    private bool hideUserSpriteOnEnter = false;

    [SerializeField]
    [Tooltip("Flag to close the door while the user approaches, or else it will wait for approach to be complete.")]
    private bool closeDoorDuringApproach = false;

    [SerializeField]
    [Tooltip("The amount of time to wait before fading out after entering a door. This is to give time to see the Close animation.")]
    private float delayBeforeFadeOutOnEnter = 0f;

    [SerializeField]
    [Tooltip("Flag to skip the UI GearFade animation sequence. If true, camera might visibly pop to the new location.")]
    private bool skipGearFadeAnimation = false;

    [SerializeField]
    [Tooltip("The material to apply to users who walk in this door. Used to mask out the player.")]
    private Material userMaterialWhenWalkingIn;

    private Door door;

    private Portal portal;

    private bool isGearFadeInFullView = false;

    private bool waitForRoomToLoad = false;

    private Material oldUserMaterial = null;

    private RaycastHit2D[] exitTraversalHits;

    private Collider2D[] exitTraversalObstacles;

    public bool NextUserShouldWalkOutOfDoor { get; set; }

    /// <summary>
    /// Gets the door for the door component on the component .
    /// </summary>
    /// <value>The door.</value>
    public Door Door
    {        
        get
        {
            // Lazily cached; it can stay null when no Door is attached, which IsUsable treats as
            // always open.
            if (this.door == null)
            {
                this.door = this.GetComponent<Door>();
            }

            return this.door;
        }
    }

    protected override bool IsInstantUse
    {
        // Walking out is instant because the user was already ported in; walking in needs an
        // approach.
        get { return this.IsUserWalkingOutOfDoor; }
    }

    public bool IsUserWalkingOutOfDoor { get; set; }

    /// <summary>
    /// Gets the portal trigger for this door.
    /// </summary>
    /// <value>The portal.</value>
    private Portal Portal
    {
        get
        {
            if (this.portal == null)
            {
                this.portal = this.GetExpectedComponent<Portal>();
            }

            return this.portal;
        }
    }

    private Node EnterWalkPoint
    {
        get { return this.enterWalkPoint; }
        set { this.enterWalkPoint = value; }
    }

    private Node ExitWalkPoint
    {
        get { return this.exitWalkPoint; }
        set { this.exitWalkPoint = value; }
    }

    /// <summary>
    /// Adds a DoorInteractable component onto the passed game object and initializes it according to the given parameters.
    /// </summary>
    /// <returns>The DoorInteractable that was added.</returns>
    /// <param name="rootObject">Root object.</param>
    /// <param name="trigger">Trigger.</param>
    /// <param name="snapNode">Snap node.</param>
    /// <param name="enterNode">Enter node.</param>
    /// <param name="exitNode">Exit node.</param>
    public static DoorInteractable AddAsComponent(
        WorldObject rootObject,
        Collider2D trigger,
        Node snapNode,
        Node enterNode,
        Node exitNode)
    {
        // If it already exists, return it
        if (rootObject.GetComponent<DoorInteractable>() != null)
        {
            return rootObject.GetComponent<DoorInteractable>();
        }
                    
        // The new component takes its settings from here, so it acts on touch and walks between
        // the given nodes.
        var interactable = rootObject.gameObject.AddComponent<DoorInteractable>();
        interactable.UseOnTouch = true;
        interactable.InteractTrigger = trigger;
        interactable.ApproachNode = snapNode;
        interactable.EnterWalkPoint = enterNode;
        interactable.ExitWalkPoint = exitNode;

        return interactable;
    }

    public override bool IsUsable()
    {
        // Doors are not usable if they're not connected
        if (this.Portal.Connectedness == Portal.ConnectionDirection.None)
        {
            return false;
        }

        // Not usable if the door is not open
        if (this.Door == null)
        {
            // A doorway without a Door component has nothing to open, so it counts as usable.
            return true;
        }

        return this.Door.IsOpen;
    }

    public override bool IsUserEligible(InteractableUser user)
    {
        // Only users with both a Fighter and a BaseController2D can be ported and moved through
        // doors.
        Fighter fighter = user.GetComponent<Fighter>();
        if (fighter == null)
        {
            return false;
        }

        BaseController2D controller = user.GetComponent<BaseController2D>();
        if (controller == null)
        {
            return false;
        }

        return base.IsUserEligible(user);
    }

    protected override void Initialize()
    {
        base.Initialize();

        // Override the use time to give the user a little while to step through the door.
        this.ApproachTimeout = 5.0f;

        // Single-slot buffers for the non-allocating casts; one hit is enough to count the path as
        // blocked.
        this.exitTraversalHits = new RaycastHit2D[1];

        this.exitTraversalObstacles = new Collider2D[1];
    }

    protected override void OnEnterUseInteractable()
    {
        base.OnEnterUseInteractable();

        // Arriving users are already at their destination, so no porting happens here.
        if (this.IsUserWalkingOutOfDoor)
        {
            return;
        }

        // Scene and zone portals move the user right away; if that fails, the use is cancelled.
        if (this.Portal is PortalToScene || this.Portal is PortalToZone)
        {
            BaseController2D userController = this.CurrentUser.GetExpectedComponent<BaseController2D>();
            bool success = this.Portal.PortUserToDestination(userController);
            if (!success)
            {
                this.StopUsing();
                return;
            }
            
            this.waitForRoomToLoad = false;
        }
        else if (this.Portal is PortalToPortal)
        {
            PortalToPortal p2p = (PortalToPortal)this.Portal;
            // The destination room is enabled first and the transfer waits in update until it
            // reports enabled.
            if (p2p.DestinationRoom != null && p2p.DestinationRoom != p2p.SourceRoom)
            {
                LevelManager.Instance.EnableRoom(p2p.DestinationRoom);
            }

            this.waitForRoomToLoad = true;
        }
        else
        {
            // Any other portal type is not supported, so the use ends immediately.
            StopUsing();
        }
    }

    protected override void OnUpdateUseInteractable()
    {
        base.OnUpdateUseInteractable();

        // Need to wait to enter the room if the room is connected
        if (this.waitForRoomToLoad)
        {
            // This cast holds because waitForRoomToLoad is only set on the PortalToPortal branch.
            PortalToPortal p2p = (PortalToPortal)this.Portal;
            Room elegibleDestinationRoom = p2p.DestinationRoom;
            // A null room skips the wait, so the user is sent on at once to the paired door.
            if (elegibleDestinationRoom == null || elegibleDestinationRoom.IsEnabled)
            {
                if (elegibleDestinationRoom != null && elegibleDestinationRoom != p2p.SourceRoom)
                {
                    // Moving to another room goes through the level manager, which receives the
                    // door the user will leave by.
                    DoorInteractable destinationDoor = this.Portal.DestinationPortal.GetComponent<DoorInteractable>();
                    LevelManager.Instance.EnterRoom(elegibleDestinationRoom, this.CurrentUser.Fighter, destinationDoor);
                }
                else
                {
                    if (elegibleDestinationRoom == null)
                    {
                        // The formatted message is built but never logged or thrown.
                        string.Format("Trying to leave to a portal [{0}] with no parent room. Make sure all your rooms have a Room component.", this.Portal.DestinationPortal);
                    }

                    DoorInteractable destinationDoor = this.Portal.DestinationPortal.GetComponent<DoorInteractable>();
                    // The paired door is flagged before the user is queued on it, so its InUse
                    // state takes the walking-out path.
                    destinationDoor.NextUserShouldWalkOutOfDoor = true;
                    this.CurrentUser.StartUsingInteractableWhenAble(destinationDoor);
                }

                // This door is released once the user has been handed on.
                this.StopUsing();
            }
        }
    }

    protected override bool IsReadyForUseAfterApproaching()
    {
        // Walking in completes only after the fade has fully covered the screen and the short
        // blackout timer has run out.
        bool isTransitionComplete = this.IsUserWalkingOutOfDoor || (this.isGearFadeInFullView && (Timers.GetTimeRemaining(TimerIDs.DelayDuringBlackout) <= 0.0f));
        return isTransitionComplete;
    }

    /// <summary>
    /// Gets the best traversable walk point among any of the exit nodes.
    /// </summary>
    /// <returns>The best traversable exit walk point.</returns>
    private Node GetBestTraversableExitWalkPoint()
    {
        // First try to get the primary walk point
        if (this.CurrentUser != null)
        {
            // Searching method 1: LOS from entryDoor snap to Exit Node
            List<Node> exitNodes = new List<Node>()
            {
                this.ExitWalkPoint
            };

            // Order matters: the primary exit point comes first, then the fallbacks in inspector
            // order; the first to pass wins.
            if (this.fallbackWalkPoints != null)
            {
                exitNodes.AddRange(this.fallbackWalkPoints);
            }

            Portal originPortal = this.GetComponent<Portal>();

            Node bestExitNode = null;
            foreach (var eNode in exitNodes)
            {
                bool canTraverse = this.UserHasLOSBetweenNode(originPortal.EntrySnapPoint, eNode);
                if (canTraverse)
                {
                    bestExitNode = eNode;
                    break;
                }
            }

            // Searching method 2: Can user stand on node
            if (bestExitNode == null)
            {
                foreach (var eNode in exitNodes)
                {
                    bool canTraverse = this.CanUserStandOnNode(eNode);
                    if (canTraverse)
                    {
                        bestExitNode = eNode;
                        break;
                    }
                }
            }

            // Default to the exit walk point
            if (bestExitNode != null)
            {
                return bestExitNode;
            }
            else
            {
                // When everything is blocked, the primary exit point is still used.
                return this.ExitWalkPoint;
            }
        }
        else
        {
            // If there's no hero, we can't make clever choices, so just default to the primary exit walk point
            return this.ExitWalkPoint;
        }
    }

    /// <summary>
    /// Checks if the user with this door node can traverse between the node and snap node without anything blocking it.
    /// </summary>
    /// <returns><c>true</c>, if user traverse between nodes is possible, <c>false</c> possible and then is obstructed.</returns>
    /// <param name="startNode">Start node.</param>
    /// <param name="endNode">End node.</param>
    private bool UserHasLOSBetweenNode(Node startNode, Node endNode)
    {
        // The shared buffer is cleared so that a hit from an earlier cast is not counted again.
        for (int i = 0; i < this.exitTraversalHits.Length; i++)
        {
            this.exitTraversalHits[i] = new RaycastHit2D();
        }

        Vector3 origin = startNode.TopDownPosition.WorldSpaceVector;
        Vector3 displacement = endNode.TopDownPosition.WorldSpaceVector - origin;

        // Assume users are a circle with radius of 5. 
        // Again, in future this is a violation of encapsulation, but this will be phased out
        int fakeRadius = 5;
        // A circle of radius 5 is swept from start to end against the player hit mask, e.g. 20
        // units along a normalized direction.
        RBPhysics2D.CircleCastNonAlloc(
            origin,
            fakeRadius,
            displacement.normalized,
            this.exitTraversalHits,
            displacement.magnitude,
            (int)Prime31.UtilityKit.Constants.Layers.HitMasks.Player);

        for (int i = 0; i < this.exitTraversalHits.Length; i++)
        {
            if (this.exitTraversalHits[i].collider != null)
            {
                // This should not happen because we've created a perfect path, but we return false
                // just in case.
                return false;
            }
        }

        return true;
    }

    private bool CanUserStandOnNode(Node endNode)
    {
        // The shared buffer is cleared so that an obstacle from an earlier query is not counted
        // again.
        for (int i = 0; i < this.exitTraversalObstacles.Length; i++)
        {
            this.exitTraversalObstacles[i] = null;
        }

        // Assume users are a circle with radius of 5. 
        // Again, in future this is a violation of encapsulation, but this will be phased out
        int fakeRadius = 5;
        RBPhysics2D.OverlapCircleNonAlloc(endNode.TopDownPosition.WorldSpaceVector, fakeRadius, this.exitTraversalObstacles, (int)Prime31.UtilityKit.Constants.Layers.HitMasks.Player);

        for (int i = 0; i < this.exitTraversalObstacles.Length; i++)
        {
            if (this.exitTraversalObstacles[i] != null)
            {
                // This should not happen because we've created a perfect path, but we return false
                // just in case.
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Hides the user sprite so she can't be seen.
    /// </summary>
    private void HideUserSprite()
    {
        this.EnableUserSprite(false);
    }

    private void ShowUserSprite()
    {
        this.EnableUserSprite(true);
    }

    private void EnableUserSprite(bool shouldEnable)
    {
        List<SpriteRenderer> userSpriteRenderers =
            this.CurrentUser.Fighter.GetComponentsInChildrenPooled<SpriteRenderer>(false);

        // The pooled list is returned to the pool after use, so it must not be kept.
        if (userSpriteRenderers == null)
        {
            return;
        }

        foreach (SpriteRenderer userRenderer in userSpriteRenderers)
        {
            userRenderer.enabled = shouldEnable;
        }

        ListPool.Free<SpriteRenderer>(userSpriteRenderers);
    }

    /// <summary>
    /// Sets the collision layers of the user to the layer used for Door usage
    /// </summary>
    private void SetUserCollisionEnabledForDoorUse(bool enabled)
    {
        WorldObject userObject = CurrentUser.GetComponentInParent<WorldObject>();
        if (userObject != null)
        {
            // Layer 25 is used while the user is inside a door and layer 9 afterwards; the two
            // must stay paired.
            int doorCollisionLayer = enabled ? 25 : 9;
            userObject.SetCollisionLayer(doorCollisionLayer);

            SpriteRenderer userSpriteRenderer = userObject.GetBodySpriteRenderer();
            if (userSpriteRenderer != null && this.userMaterialWhenWalkingIn != null)
            {
                if (enabled)
                {
                    // The original material is saved on entry so it can be restored on exit; a
                    // second entry without an exit would overwrite it.
                    this.oldUserMaterial = userSpriteRenderer.material;
                    userSpriteRenderer.material = this.userMaterialWhenWalkingIn;
                }
                else
                {
                    userSpriteRenderer.material = this.oldUserMaterial;
                }
            }

            BaseController2D userController = userObject.GetComponent<BaseController2D>();
            if (userController != null)
            {
                // Height is ignored while inside the door so the user can walk through the door
                // frame.
                userController.IgnoreHeight = enabled;
            }
        }
    }

    /// <summary>
    /// Handles the door opening. This is listened to for events, so should only be used for single-frame effects
    /// such as playing users. For two-way door interactions, if the Door continues to be open during use, this will
    /// be handled as the user leaves the door.
    /// </summary>
    private void HandleDoorOpened()
    {
        // Sent as a message so that DelayBeforeExitingDoor can react to it by moving to
        // Approaching.
        this.SendMsg(new Messages.DoorOpened());
    }

    #region DoorInteractableStateMachine
    /// <summary>
    /// When walking into a door, the states happen in this order:
    /// NA -> AwaitingUsers
    /// AwaitingUsers -> InUse.Approaching (walk towards door)
    /// InUse.Approaching -> InUse.DelayBeforeExitingDoor (wait for door door to finish opening)
    /// InUse.DelayBeforeExitingDoor -> InUse.Approaching (walk through door after opening)
    /// InUse.Approaching -> NA (Exit back to normal when done)
    /// 
    /// Walking out of a door follows these states:
    /// NA -> AwaitingUsers
    /// AwaitingUsers -> InUse.WalkingOutOfDoor (Animation New State) -> NA
    /// </summary>
    protected class DoorInteractableStateMachine : Interactable.InteractableStateMachine
    {
        static RaycastHit2D[] CompanionDestinationHits = new RaycastHit2D[1];

        protected class InUse : Interactable.InteractableStateMachine.InUse
        {
            private static void Enter(Instance instance)
            {
                DoorInteractable owner = (DoorInteractable)instance.User;

                owner.isGearFadeInFullView = false;

                // Prevent others from trying to use this door
                if (owner.Door != null)
                {
                    owner.Door.IsInUseByHero = true;
                }

                // The flag set on the paired door is used once and then cleared, so later users
                // walk in normally.
                owner.IsUserWalkingOutOfDoor = owner.NextUserShouldWalkOutOfDoor;
                owner.NextUserShouldWalkOutOfDoor = false;

                // Get the approach node for the hero
                if (owner.IsUserWalkingOutOfDoor)
                {
                    // An arriving user walks toward the best clear exit point; a leaving user
                    // walks toward the enter point.
                    owner.ApproachNode = owner.GetBestTraversableExitWalkPoint();
                }
                else
                {
                    owner.ApproachNode = owner.EnterWalkPoint;
                }

                // The collision layer and material are swapped before either branch runs;
                // InUse.Exit undoes this.
                owner.SetUserCollisionEnabledForDoorUse(true);

                if (owner.IsUserWalkingOutOfDoor)
                {
                    EnterInUseForWalkingOutOfDoor(instance);
                }
                else
                {
                    EnterInUseForWalkingIntoDoor(instance);
                }
            }

            private static void EnterInUseForWalkingIntoDoor(Instance instance)
            {
                DoorInteractable owner = (DoorInteractable)instance.User;

                // Flow: Darken and then move, then lighten again
                if (!owner.skipGearFadeAnimation && GearFade.Instance != null)
                {
                    // The gear fade darkens the screen for one second; its callback starts the
                    // blackout timer that gates readiness.
                    GearFade.Instance.FadeIn(
                        1.0f, 
                        owner.delayBeforeFadeOutOnEnter,
                        delegate() {
                            HandleTransitionExitComplete(instance);
                        },
                        false);
                }
                else
                {
                    // Without a fade, the blackout timer starts straight away.
                    HandleTransitionExitComplete(instance);
                }
            }

            private static void EnterInUseForWalkingOutOfDoor(Instance instance)
            {
                DoorInteractable c2d = (DoorInteractable)instance.User;

                // Port the user in at this door
                BaseController2D userController = c2d.CurrentUser.GetComponent<BaseController2D>();
                // The user is placed at this door before the camera and companion are set up
                // around them.
                c2d.Portal.PortInUser(userController);

                Hero hero = userController.GetComponent<Hero>();
                if (hero != null)
                {
                    hero.WantsToHero.CancelCurrentEmote = true;
                }

                // If the hero has a companion, place them beside the door. if no room, exactly on the door
                if (hero != null && hero.Companion != null && !c2d.skipGearFadeAnimation)
                {
                    TopDown2DVector topDown = c2d.ApproachNode.TopDownPosition;
                    Vector3 walkDirection = (topDown.WorldSpaceVector - c2d.EnterWalkPoint.TopDownPosition.WorldSpaceVector).normalized;
                    
                    // The walk direction is turned -90 degrees to get a sideways offset, so the
                    // companion stands 10 units beside the exit point.
                    Quaternion orientation = Quaternion.Euler(0, 0, -90);
                    Vector2 endPos = topDown.GameSpaceXY + (Vector2)(orientation * walkDirection) * 10f;
                    CompanionDestinationHits[0] = new RaycastHit2D();
                    RBPhysics2D.LineCastNonAlloc(
                        topDown.GameSpaceVector,
                        endPos,
                        DoorInteractable.DoorInteractableStateMachine.CompanionDestinationHits,
                        (int)Prime31.UtilityKit.Constants.Layers.HitMasks.Player);

                    Vector2 offsetTopDownPosition;
                    // If the side spot is blocked, the companion is placed exactly on the exit
                    // point.
                    if (DoorInteractable.DoorInteractableStateMachine.CompanionDestinationHits[0].collider == null)
                    {
                        offsetTopDownPosition = endPos;
                    }
                    else
                    {
                        offsetTopDownPosition = topDown.GameSpaceXY;
                    }

                    TopDown2DVector companionPosition = new TopDown2DVector(offsetTopDownPosition, topDown.GameHeight);
                    // The companion keeps its own desired height rather than the height at the
                    // node.
                    companionPosition.GameHeight = hero.Companion.DesiredHeight;

                    hero.Companion.SnapToPosition(companionPosition, false);
                }

                // The door is snapped to a known state, then told to open, so the opening
                // animation plays only when it started closed.
                if (c2d.Door != null)
                {
                    if (c2d.isDoorOpenWhenEntering)
                    {
                        c2d.Door.SendMsg(new Door.Messages.OpenImmediately());
                    }
                    else
                    {
                        c2d.Door.SendMsg(new Door.Messages.CloseImmediately());
                    }

                    c2d.Door.SendMsg(new Door.Messages.Open());
                }

                // The camera follows the exit point while the user walks out, and later goes back
                // to the user.
                CameraManager.Instance.SetFollowTarget(c2d.ApproachNode.transform, true);

                if (!c2d.skipGearFadeAnimation && GearFade.Instance != null)
                {
                    GearFade.Instance.FadeOut();
                }

                // After a little while, the user will load the next scene because of this switch.
                ChangeState<DelayBeforeExitingDoor>(instance);
            }

            private static void Exit(Instance instance)
            {
                DoorInteractable c2d = (DoorInteractable)instance.User;

                if (c2d.Door != null)
                {
                    c2d.Door.IsInUseByHero = false;
                }

                c2d.SetUserCollisionEnabledForDoorUse(false);
                // The blackout timer is stopped so that a timer left over from an interrupted use
                // cannot mark the next use ready.
                c2d.Timers.StopTimer(TimerIDs.DelayDuringBlackout);
            }

            private static void HandleTransitionExitComplete(Instance instance)
            {
                DoorInteractable c2d = (DoorInteractable)instance.User;
                c2d.isGearFadeInFullView = true;
                c2d.Timers.StartTimer(TimerIDs.DelayDuringBlackout, 0.4f);
            }

            protected class DelayBeforeExitingDoor : State
            {
                private static void Enter(Instance instance)
                {
                    DoorInteractable c2d = (DoorInteractable)instance.User;

                    // The user stays hidden until the door has opened; Approaching shows the
                    // sprite again.
                    c2d.HideUserSprite();
                    // If the door is already open, the Opened event would never fire, so the
                    // handler is called directly.
                    if (c2d.Door != null && c2d.Door.IsOpening)
                    {
                        c2d.Door.Opened.AddListener(c2d.HandleDoorOpened);
                    }
                    else
                    {
                        c2d.HandleDoorOpened();
                    }
                }

                private static void Exit(Instance instance)
                {
                    DoorInteractable c2d = (DoorInteractable)instance.User;
                    // The listener is removed so that later openings of the door do not resend
                    // DoorOpened.
                    if (c2d.Door != null)
                    {
                        c2d.Door.Opened.RemoveListener(c2d.HandleDoorOpened);

                        // Allow others to use this door
                        c2d.Door.IsInUseByHero = false;
                    }
                }

                private static void Handle(Instance instance, DoorInteractable.Messages.DoorOpened msg)
                {
                    ChangeState<Approaching>(instance);
                }
            }

            protected new class Approaching : Interactable.InteractableStateMachine.InUse.Approaching
            {
                private static void Enter(Instance instance)
                {
                    DoorInteractable c2d = (DoorInteractable)instance.User;

                    if (c2d.IsUserWalkingOutOfDoor)
                    {
                        EnterApproachingForWalkingOutOfDoor(instance);
                    }
                    else
                    {
                        EnterApproachingForWalkingIntoDoor(instance);

                        // Set the appropriate emote for door approaches
                        if (c2d.approachAnimation == HeroApproachAnimation.JumpInDoor)
                        {
                            // A jump approach needs at least 0.7s and a target point; it assumes
                            // the user has a Hero.
                            Hero user = c2d.CurrentUser.GetComponent<Hero>();
                            c2d.MinimumApproachTime = 0.7f;
                            user.WantsToHero.JumpToPoint = c2d.ApproachNode.TopDownPosition;
                        }
                    }
                }

                private static void EnterApproachingForWalkingIntoDoor(Instance instance)
                {
                    DoorInteractable c2d = (DoorInteractable)instance.User;
                    // When closeDoorDuringApproach is set, the door closes as the approach starts;
                    // otherwise it closes once the approach ends.
                    if (c2d.Door != null && c2d.Door.CloseAfterUserEntersDoor && c2d.closeDoorDuringApproach)
                    {
                        c2d.Door.SendMsg(new Door.Messages.Close());
                    }
                }

                private static void EnterApproachingForWalkingOutOfDoor(Instance instance)
                {
                    DoorInteractable c2d = (DoorInteractable)instance.User;
                    c2d.ShowUserSprite();
                }

                private static void Exit(Instance instance)
                {
                    DoorInteractable c2d = (DoorInteractable)instance.User;
                    if (c2d.IsUserWalkingOutOfDoor)
                    {
                        ExitApproachingForWalkingOutOfDoor(instance);
                    }
                    else
                    {
                        ExitApproachingForWalkingIntoDoor(instance);
                    }
                }

                private static void ExitApproachingForWalkingIntoDoor(Instance instance)
                {
                    DoorInteractable c2d = (DoorInteractable)instance.User;

                    // Need to hide the user sprite if it persists over the actual portal load 
                    if (!c2d.IsUserWalkingOutOfDoor)
                    {
                        if (c2d.hideUserSpriteOnEnter)
                        {
                            c2d.HideUserSprite();
                        }
                    }

                    // Climbing doors queue a rope climb emote; this needs a Hero on the user.
                    if (c2d.approachAnimation == HeroApproachAnimation.Climb)
                    {
                        Hero player = c2d.CurrentUser.GetComponent<Hero>();
                        Hero.Desired.Emote enterEmote = new Hero.Desired.Emote();
                        enterEmote.StartAnimID = Hero.AnimID.ClimbRopeStart;
                        enterEmote.LoopAnimID = Hero.AnimID.ClimbRopeLoop;
                        player.WantsToHero.EnqueueEmote(enterEmote);
                    }

                    if (c2d.Door != null && c2d.Door.CloseAfterUserEntersDoor && !c2d.closeDoorDuringApproach)
                    {
                        c2d.Door.SendMsg(new Door.Messages.Close());
                    }
                }

                private static void ExitApproachingForWalkingOutOfDoor(Instance instance)
                {
                    DoorInteractable c2d = (DoorInteractable)instance.User;

                    // Depending on the door type, close the door on the exit side
                    CameraManager.Instance.SetFollowTarget(c2d.CurrentUser.transform, false);

                    if (c2d.Door != null && c2d.Door.CloseAfterUserLeavesDoor)
                    {
                        c2d.Door.SendMsg(new Door.Messages.Close());
                    }
                }

                private static void Handle(Instance instance, CommonMessages.TimerCompleted timerMsg)
                {
                    // Both branches pass the message on the same way.
                    if (timerMsg.TimerId == "ApproachTimeout")
                    {
                        StateNextHandler(instance, ref timerMsg);
                    }
                    else
                    {
                        StateNextHandler(instance, ref timerMsg);
                    }
                }
            }
        }
    }
    #endregion

    [System.Serializable]
    private struct DoorTimeline
    {
        private bool hideUserAfterApproach;
    }

    private enum HeroApproachAnimation
    {
        Walk,
        JumpInDoor,
        Climb,
    }

    #region TimerIDs

    protected static class TimerIDs
    {
        public const string DelayDuringBlackout = "DelayDuringBlackout";
    }
    #endregion
}
