/*
 * Gives scene entities a shared base: lazily cached node, controller and listener lookups,
 * spawning and parenting, collider and contact queries, and an anim layer over Unity's Animator.
 * Each frame Update scales Time.deltaTime by TimeScale, advances anim tracking, timers and
 * time-sinces, ticks registered components, sends an Update message to the state machine, then
 * pushes facing parameters to the Animator. Playing an anim resolves an enum through the
 * AnimTemplate, stops the previous anim, starts the Animator state, arms its timed events and runs
 * its played events. Anim state is saved on disable and restored on enable.
 */
using System;
using System.Collections.Generic;
using MelbeTiaGames.StateMachine;
using MelbeTiaGames.Tools;
using UnityEngine;

[SelectionBase, DisallowMultipleComponent, RequireComponent(typeof(Node))]
public class WorldObject : RBMonoBehaviour, IStateMachineUser, INotificationSender, IMessageReceiver
{
    /// <summary>
    /// Sentinel meaning no explicit start point; it equals the default normalizedTime of Unity's
    /// Animator.Play, so it can be passed straight through.
    /// </summary>
    public const float InvalidAnimStartOffset = float.NegativeInfinity;

    // Helper Classes
    private class AnimState
    {
        /// <summary>
        /// Anim and normalized time captured when the object is disabled, or requested while
        /// inactive, so OnEnable can resume it.
        /// </summary>
        public Anim Anim { get; set; }
        public float NormalizedTime { get; set; }
    }

    /// <summary>
    /// Timed events of the current anim still waiting to fire in this loop; each is removed when it
    /// fires, and the list is refilled at every loop boundary.
    /// </summary>
    private readonly List<AnimEvent> currentAnimationTimedEvents = new List<AnimEvent>();

    [BackingFieldTooltip]
    [Header("World Object")]
    [SerializeField]
    private Animator animator;

    /// <summary>
    /// When false, looping anims still re-arm their timed events at each boundary but no
    /// AnimationLoopCompleted message is sent.
    /// </summary>
    [Header("World Object Anim")]
    [SerializeField]
    [Tooltip("Set this flag to have the object receive Loop Completed messages. This is an optimization to reduce message spam.")]
    private bool sendsAnimationLoopCompletedMessage;

    [SerializeField]
    [Tooltip("The BlendDirectionStyle to use for this WorldObject.")]
    private BlendDirectionStyle facingBlendType = BlendDirectionStyle.One;

    [SerializeField]
    [Tooltip("The AnimTemplate that determines the states of the AnimatorController.")]
    private AnimTemplate currentAnimTemplate;

    /// <summary>
    /// Anim started by InternalPlayAnim; CleanUpCurrentAnim sets it to null when it stops or when a
    /// non-looping anim completes.
    /// </summary>
    private Anim currentAnim;
    /// <summary>
    /// Gates UpdateAnim and facing updates; it is set true only after an Animator state was
    /// actually started.
    /// </summary>
    private bool isPlaying;
    /// <summary>
    /// Whole loops already handled, the integer part of normalized time at the last boundary; reset
    /// to 0 on each new play.
    /// </summary>
    private int lastDetectedLoop;
    /// <summary>
    /// Raw Animator normalized time from the last UpdateAnim, whole loops included, e.g. 2.75 after
    /// almost three loops.
    /// </summary>
    private float lastNormalizedTime;
    /// <summary>
    /// Non-null only between a disable, or an inactive play request, and the next OnEnable.
    /// </summary>
    private AnimState savedAnimState;

    /// <summary>
    /// Reused struct filter; GetContacts rewrites its trigger flag and layer mask for each collider
    /// before each overlap query.
    /// </summary>
    private ContactFilter2D defaultContactFilter2D;
    public StateMachine.Instance StateMachineInstance { get; set; }

    private NotificationListeners notificationListeners;
    public NotificationListeners NotificationListeners
    {
        get
        {
            // Created on first access, so objects that never get listeners allocate nothing.
            if (this.notificationListeners == null)
            {
                this.notificationListeners = new NotificationListeners();
            }
            return this.notificationListeners;
        }
    }

    /// All world objects will have a Node child representing their position/rotation within the zone
    private Node root;
    public Node Root
    {
        get
        {
            if (this.root == null)
            {
                this.root = this.GetExpectedComponent<Node>();
            }
            return root;
        }
    }

    /// Optional child node representing the center of mass. If null, root is the center of mass
    public Node CenterOfMassNode
    {
        get
        {
            if(Root.HasNode(NodeID.CenterOfMass))
                return Root.FindNodeByID(NodeID.CenterOfMass);
            return Root;
        }
    }

    /// Animator component
    public Animator Animator
    {
        get { return animator; }
        set
        {
            this.animator = value;
        }
    }

    float mTimeScale;

    /// Track a scale to apply to various tracked time such as animation and physics
    public float TimeScale
    {
        get { return mTimeScale; }
        private set
        {
            // Negative scales clamp to 0, e.g. -0.5 becomes 0, which freezes the scaled deltaTime
            // in Update.
            mTimeScale = Mathf.Max(0, value);
        }
    }

    /// Controller component (Optional)
    BaseController2D baseController2D;

    protected BaseController2D BaseController2D
    {
        get
        {
            // While no BaseController2D exists the field stays null, so GetComponent runs again on
            // every access.
            if (this.baseController2D == null)
            {
                this.baseController2D = GetComponent<BaseController2D>();
            }

            return this.baseController2D;
        }
    }

    /// <summary>
    /// Created in Initialize and advanced by BaseUpdate with the scaled deltaTime.
    /// </summary>
    TimerSet timers;
    protected TimerSet Timers { get { return this.timers; } }

    TimeSinceSet timeSinces;
    protected TimeSinceSet TimeSinces { get { return this.timeSinces; } }

    /// <summary>
    /// Filled in Initialize from ITickableComponent children and extended by RegisterComponent;
    /// each entry is ticked after BaseUpdate in Update.
    /// </summary>
    List<ITickableComponent> componentsToTick;

    /// Creates a new object of type T, derived from a given WorldObject. Uses the source object's position
    static public T Spawn2D<T>(WorldObject sourceWorldObject, TopDown2DVector spawnPosition, float faceHeading = -90)
        where T : WorldObject
    {
        // Clones the whole source GameObject at the world-space point; when a BaseController2D is
        // present, it is also snapped to the same position.
        GameObject spawnedObject = GameObject.Instantiate(sourceWorldObject.gameObject, spawnPosition.WorldSpaceVector, Quaternion.identity);
        BaseController2D controller = spawnedObject.GetComponent<BaseController2D>();
        if (controller != null)
        {
            controller.SnapToPosition(spawnPosition);
        }
        var spawnedWorldObject = spawnedObject.GetComponent<WorldObject>();
        // The default heading of -90 applies to every spawn unless the caller passes another.
        spawnedWorldObject.Root.FaceHeading = faceHeading;
        return spawnedObject.GetExpectedComponent<T>();
    }

    /// Spawns a copy of the prefab, its type inferred from the prefab
    static public T Spawn2D<T>(T sourceWorldObject, TopDown2DVector spawnPosition, float faceHeading = -90)
        where T : WorldObject
    {
        // The cast selects the WorldObject overload; without it, overload resolution would pick
        // this method again and recurse forever.
        return Spawn2D<T>((WorldObject)sourceWorldObject, spawnPosition, faceHeading);
    }

    /// Snaps the world object to a specified topdown 2D position
    public void SnapTo2D(TopDown2DVector position)
    {
        // Objects with a controller move through it; others only set transform.position.
        if (this.BaseController2D != null)
        {
            this.BaseController2D.SnapToPosition(position);
        }
        else
        {
            transform.position = position.WorldSpaceVector;
        }
    }

    /// Attach the node to a specified parent node
    public void AttachTo(Node node, bool keepCurrentPosition = false, bool keepCurrentFaceHeading = false)
    {
        // worldPositionStays is true, so the object keeps its world pose until the optional snap
        // below.
        this.Root.gameObject.transform.SetParent(node.gameObject.transform, true);
        if (!keepCurrentPosition)
        {
            SnapTo2D(node.TopDownPosition);
        }

        if (!keepCurrentFaceHeading)
        {
            // A zero local heading makes the object face the same way as its new parent.
            this.Root.LocalFaceHeading = 0;
        }
    }

    /// Unattaches the object from any parent
    public void Detach()
    {
        this.Root.gameObject.transform.SetParent(null, true);
    }

    /// Sends the msg to the object's state machine
    public virtual void SendMsg<T>(T msg = default) where T : struct
    {
        // Does nothing while StateMachineInstance is null.
        this.StateMachineInstance?.SendMsg(msg);
    }

    /// Gets the Room on the ground where the world object currently is (or null)
    public Room GetContainingRoom()
    {
        LevelManager levelManager = LevelManager.Instance;
        // Only a GameLevelManager with a Zone can answer; any other level manager yields null.
        if(levelManager != null && levelManager is GameLevelManager) {
            var zone = ((GameLevelManager)levelManager).Zone;
            if (zone != null) {
                return zone.GetRoomContainingPoint(this.Root.TopDownPosition);
            }
        }

        return null;
    }

    /// Finds node by id, searching in descendants
    public Node FindNodeByID(NodeID id)
    {
        return this.Root.FindNodeByID(id);
    }
    
    public SpriteRenderer GetBodySpriteRenderer()
    {
        // Prefers the assigned Animator, then the best one among children, and takes its
        // SpriteRenderer; with no Animator, the first SpriteRenderer in children is used.
        Animator animator = this.Animator;
        if (animator == null)
        {
            animator = this.GetBestAnimator();
        }

        if (animator != null)
        {
            return animator.GetExpectedComponent<SpriteRenderer>();
        }

        return this.GetExpectedComponentInChildren<SpriteRenderer>();
    }

    public Sprite FindBodySprite()
    {
        SpriteRenderer renderer = this.GetBodySpriteRenderer();
        if (renderer != null)
        {
            return renderer.sprite;
        }

        return null;
    }
    
    /// Gets the Sprites folder (includes sprite children)
    public GameObject GetSpritesContainer()
    {
        // Requires a direct child named Sprites, since transform.Find with a plain name searches
        // only direct children.
        return this.transform.Find("Sprites").gameObject;
    }

    public void SetShadowEnabled(bool isEnabled)
    {
        // Only the first WorldShadow in children is toggled, together with the SpriteRenderer on
        // its object.
        var shadow = this.GetComponentInChildren<WorldShadow>();
        if (shadow != null)
        {
            shadow.enabled = isEnabled;
            shadow.GetComponent<SpriteRenderer>().enabled = isEnabled;
        }
    }

    public void SetCollisionEnabled(bool isEnabled)
    {
        foreach (Collider2D collider in this.GetBodyColliders())
        {
            collider.enabled = isEnabled;
        }
    }
    
    public void SetCollisionLayer(int layer)
    {
        foreach (Collider2D collider in this.GetBodyColliders())
        {
            collider.gameObject.layer = layer;
        }
    }

    public void SetCollisionScale(float scale)
    {
        foreach (Collider2D collider in this.GetBodyColliders())
        {
            // Replaces the scale rather than multiplying it, so passing 1 restores the unscaled
            // size.
            collider.transform.localScale = Vector3.one * scale;
        }
    }

    public void SetCollisionIgnoredAgainstWorldObject(WorldObject otherWorldObject, bool shouldIgnore = true, bool affectTriggers = false)
    {
        foreach (Collider2D collider in this.GetBodyColliders())
        {
            foreach (Collider2D otherWorldObjectCollider in otherWorldObject.GetBodyColliders())
            {
                // Pairs involving a trigger are left alone unless affectTriggers is set; with it,
                // every pair of body colliders is toggled.
                if (affectTriggers || (!collider.isTrigger && !otherWorldObjectCollider.isTrigger))
                {
                    Physics2D.IgnoreCollision(collider, otherWorldObjectCollider, shouldIgnore);
                }
            }
        }
    }

    public Collider2D[] GetBodyColliders()
    {
        // Lookup order: the controller's PhysicsTransform, else a child named Collision; if that
        // gives null, a child named Colliders. With a controller whose PhysicsTransform is null,
        // Collision is not tried.
        Transform bodyCollision = this.BaseController2D != null ? this.BaseController2D.PhysicsTransform : this.transform.Find("Collision");
        if (bodyCollision == null)
        {
            bodyCollision = this.transform.Find("Colliders");
        }

        Collider2D[] bodyColliders;
        if (bodyCollision != null)
        {
            bodyColliders = bodyCollision.GetComponentsInChildren<Collider2D>();
        }
        else
        {
            // With no collision container the result is an empty array, so callers' loops simply
            // do nothing.
            bodyColliders = new Collider2D[0];
        }

        return bodyColliders;
    }

    /// <summary>
    /// Shared result buffer of 25 slots; the overlap query fills at most that many per collider, so
    /// extra overlaps are not reported.
    /// </summary>
    private Collider2D[] currentContactsForCollider = new Collider2D[25];
    private const int MaxNumContactsToReport = 25;

    /// Gets a list of contacts between us and and colliders that are currently overlapping
    public List<Collider2D> GetContacts(bool includeTriggers = true)
    {
        // Includes inactive children, then drops colliders whose master WorldObject is another
        // one, walking backwards so RemoveAt keeps the remaining indices valid.
        List<Collider2D> ourColliders = this.GetComponentsInChildrenPooled<Collider2D>(true);
        for (int i = ourColliders.Count - 1; i >= 0; i--)
        {
            if (ourColliders[i].GetMasterWorldObject() != this)
            {
                ourColliders.RemoveAt(i);
            }
        }

        List<Collider2D> contacts = ListPool.Allocate<Collider2D>();
        foreach (Collider2D collider in ourColliders)
        {
            defaultContactFilter2D.useTriggers = includeTriggers;
            // Uses the collision matrix row for this collider's layer, so only layers it can
            // collide with are reported.
            defaultContactFilter2D.SetLayerMask(Physics2D.GetLayerCollisionMask(collider.gameObject.layer));
            int numContacts = collider.OverlapCollider(defaultContactFilter2D, currentContactsForCollider);
            for (int i = 0; i < numContacts; i++)
            {
                // A foreign collider touching several of ours appears once per touching collider;
                // entries are not deduplicated.
                contacts.Add(currentContactsForCollider[i]);
            }
        }
        // Only the temporary collider list is returned to the pool; the returned list also comes
        // from ListPool and is not freed here.
        ListPool.Free(ourColliders);
        return contacts;
    }

    /// <summary>
    /// Shared buffer of 25 contact points reused by every GetContactPoints call.
    /// </summary>
    private ContactPoint2D[] currentContactPointsForCollider = new ContactPoint2D[25];

    /// Gets a list of contacts with everything that are currently touching us
    public List<ContactPoint2D> GetContactPoints()
    {
        List<Collider2D> ourColliders = this.GetComponentsInChildrenPooled<Collider2D>(true);
        for (int i = ourColliders.Count - 1; i >= 0; i--)
        {
            if (ourColliders[i].GetMasterWorldObject() != this)
            {
                ourColliders.RemoveAt(i);
            }
        }

        List<ContactPoint2D> contacts = ListPool.Allocate<ContactPoint2D>();
        foreach (Collider2D collider in ourColliders)
        {
            // Fills at most the buffer's 25 entries for each collider.
            int numContacts = collider.GetContacts(currentContactPointsForCollider);
            for (int i = 0; i < numContacts; i++)
            {
                contacts.Add(currentContactPointsForCollider[i]);
            }
        }
        ListPool.Free(ourColliders);
        return contacts;
    }

    /// Adds a component to the same object as this world object
    protected void RegisterComponent<T>() where T : RBMonoBehaviour
    {
        // componentsToTick is created in Initialize, so this must run after it.
        var component = this.gameObject.AddComponent<T>();
        // Components that implement ITickableComponent are added to componentsToTick here.
        if ((object)component is ITickableComponent)
        {
            componentsToTick.Add((ITickableComponent)(object)component);
        }
    }
    
    protected override void Initialize()
    {
        base.Initialize();

        componentsToTick = new List<ITickableComponent>();
        // GetComponentsInChildren also covers this object's own components, so a tickable on the
        // root is picked up too.
        var components = GetComponentsInChildren<ITickableComponent>();
        componentsToTick.AddRange(components);
        
        // Set here because mTimeScale otherwise starts at 0, which would freeze all scaled time.
        TimeScale = 1;
        if (this.Animator == null)
        {
            CacheBestAnimator();
        }

        // Both sets exist before the state machine is instantiated.
        timers = new TimerSet(this);
        timeSinces = new TimeSinceSet();
        StateMachine.Instantiate(this);
    }

    protected override void LateInitialize()
    {
        // Swaps in the template's generated controller only when both a template and an Animator
        // exist, then tells the state machine initialization is done.
        if (this.currentAnimTemplate != null && this.Animator != null)
        {
            AssignAnimTemplateAnimatorControllerToAnimator();
        }

        SendMsg(new CommonMessages.InitializationCompleted());
    }

    protected virtual void BaseUpdate(float deltaTime)
    {
        // Anim tracking runs first, so timed and completion events fire before timers in the same
        // frame.
        UpdateAnim();
        this.timers.Update(deltaTime);
        this.timeSinces.Update(deltaTime);
    }

    protected void Update()
    {
        // E.g. TimeScale 0.5 at 1/60 s gives 1/120 s to every tick below.
        float deltaTime = TimeScale * Time.deltaTime;

        BaseUpdate(deltaTime);
        foreach(ITickableComponent tc in componentsToTick)
        {
            tc.Tick(deltaTime);
        }

        SendMsg(new CommonMessages.Update { DeltaTime = deltaTime });
        
        // Facing params are pushed last, after the state machine may have changed the heading this
        // frame.
        PostUpdate(deltaTime);
    }

    protected override void Reset()
    {
        base.Reset();

        // Mirrors the Initialize defaults without creating timers or a state machine.
        TimeScale = 1;
        if (this.Animator == null)
        {
            CacheBestAnimator();
        }
    }

    void PostUpdate(float deltaTime)
    {
        PostUpdateAnim(deltaTime);
    }

    void CacheBestAnimator()
    {
        if (this.animator == null)
        {
            this.animator = GetBestAnimator();
        }
    }

    Animator GetBestAnimator()
    {
        Animator animator = null;
        var componentsInChildren = this.gameObject.GetComponentsInChildrenPooled<Animator>(false);
        foreach (Animator animatorComponent in componentsInChildren)
        {
            // Skips animators that belong to a nested WorldObject; one on this object, or with no
            // WorldObject under it, is taken, and the first match wins.
            WorldObject possibleWorldObject = animatorComponent.GetComponentInChildren<WorldObject>();
            if (possibleWorldObject == null || possibleWorldObject == this)
            {
                animator = animatorComponent;
                break;
            }
        }

        ListPool.Free(componentsInChildren);

        return animator;
    }

    void SnapToMasterTilemapGround(MasterTilemaps masterTilemap)
    {
        var tilemap = masterTilemap.GetTilemapLayer(MasterTilemaps.LayerID.AllTiles);
        // The inverted cell size turns world units into cell units, e.g. cell 0.5 gives factor 2,
        // so position (3.2, 1.1) lands in cell (6, 2).
        var cellSize = new Vector2(1f / tilemap.cellSize.x, 1f / tilemap.cellSize.y);

        var cellPosition = Vector2Int.FloorToInt(Vector2.Scale(Root.transform.position, cellSize));
        var closestDepth = tilemap.GetClosestDepth(cellPosition);
        // Only a depth within the tilemap's z bounds moves the object; z becomes the negated
        // height of that layer.
        if (closestDepth >= tilemap.cellBounds.zMin)
        {
            this.transform.position = new Vector3(this.transform.position.x, this.transform.position.y, -WorldPhysics.GetHeightForLayer(closestDepth));
        }
    }

    #region Animation

    /// Gets the configured type of facing blend for this world object
    public BlendDirectionStyle FacingBlendType { get { return this.facingBlendType; } }

    /// Gets the current direction the object is facing based on their BlendDirectionType
    public BlendDirection CurrentFacingBlend { get { return BlendDirection.GetBestDirectionForVector(this.Root.FaceDirection, this.FacingBlendType); } }

    /// Gets the currently playing anim
    public Anim CurrentAnim { get { return this.currentAnim; } }

    /// Get or set the current anim template
    public AnimTemplate CurrentAnimTemplate
    {
        get { return currentAnimTemplate; }
        set
        {
            // The current state is captured before the controller swap and replayed by hash on
            // layer 0, so it only resumes if the new controller has a state at the same path.
            // Requires a non-null Animator.
            var animatorStateInfo = this.Animator.GetCurrentAnimatorStateInfo(0);

            this.currentAnimTemplate = value;
            AssignAnimTemplateAnimatorControllerToAnimator();

            this.Animator.Play(animatorStateInfo.fullPathHash, 0);
        }
    }

    /// Returns the last fraction animation the animator has played
    public float LastAnimatorNormalizedTime
    {
        get
        {
            // Returns only the fraction of the current loop, e.g. 2.75 gives 0.75; negative times
            // give 0.
            if (lastNormalizedTime < 0)
            {
                return 0.0f;
            }

            return lastNormalizedTime - (int)lastNormalizedTime;
        }
    }

    /// Tells this World Object to play the animator state and direction as specified
    public void PlayAnim(Enum animEnum)
    {
        PlayAnim(animEnum, InvalidAnimStartOffset);
    }

    /// Tells this World Object to play the animator state and direction as specified, at a certain point in progress
    public void PlayAnim(Enum animEnum, float startOffset)
    {
        // A missing template, or an enum with no Anim in it, is ignored silently.
        if (CurrentAnimTemplate == null)
        {
            return;
        }

        Anim anim = CurrentAnimTemplate.GetAnimFromEnum(animEnum);
        if (anim == null)
        {
            return;
        }

        InternalPlayAnim(anim, startOffset);
    }

    void UpdateAnim()
    {
        // Timed events run before the loop check, so the last loop's remaining events fire before
        // they are re-armed; lastNormalizedTime is stored last.
        if (Animator != null && Animator.runtimeAnimatorController != null && isPlaying)
        {
            AnimatorStateInfo currentAnimatorStateInfo = Animator.GetCurrentAnimatorStateInfo(0);
            ExecuteAnimTimedEvents(currentAnimatorStateInfo);
            CheckAnimCompleted(currentAnimatorStateInfo);
            this.lastNormalizedTime = currentAnimatorStateInfo.normalizedTime;
        }
    }

    void PostUpdateAnim(float deltaTime)
    {
        UpdateAnimatorFacingParams();
    }

    public void ResetAnimatorFacingParams()
    {
        UpdateAnimatorFacingParams();
    }

    void UpdateAnimatorFacingParams()
    {
        if (Animator != null && Animator.runtimeAnimatorController != null && isPlaying)
        {
            BlendDirection imageDir = CurrentFacingBlend;
            if (Animator.runtimeAnimatorController != null)
            {
                Animator.SetFloat("FaceX", imageDir.BlendValue.x);
                Animator.SetFloat("FaceY", imageDir.BlendValue.y);
            }
        }
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        if (Animator != null && savedAnimState != null)
        {
            // The same anim resumes at the saved time without re-running its played events; a
            // different one goes through the full play path.
            if (currentAnim == savedAnimState.Anim)
            {
                Animator.Play(savedAnimState.Anim.AnimatorState, 0, savedAnimState.NormalizedTime);
            }
            else
            {
                InternalPlayAnim(savedAnimState.Anim, savedAnimState.NormalizedTime);
            }
            savedAnimState = null;
        }
    }

    protected override void OnDisable()
    {
        base.OnDisable();

        // Stores the raw normalized time, whole loops included, for OnEnable to restart from.
        if (Animator != null && currentAnim != null)
            {
                savedAnimState = new AnimState();
                savedAnimState.Anim = currentAnim;
                savedAnimState.NormalizedTime = this.lastNormalizedTime;
            }
    }


    /// Check whether this world object has an animation and will respond while playing it
    protected bool HasAnim(Enum animEnum)
    {
        // Unlike PlayAnim, this also reports false when there is no Animator.
        if (Animator == null)
        {
            return false;
        }

        if (CurrentAnimTemplate == null)
        {
            return false;
        }

        Anim anim = CurrentAnimTemplate.GetAnimFromEnum(animEnum);
        if (anim == null)
        {
            return false;
        }
        return true;
    }

    void InternalPlayAnim(Anim anim, float startOffset = InvalidAnimStartOffset)
    {
        // An inactive object only records the request; OnEnable replays it, so played events run
        // then instead.
        if (!gameObject.activeInHierarchy)
        {
            // save the animation to play for whenever the game object is enabled again
           savedAnimState = new AnimState();
           savedAnimState.Anim = anim;
           savedAnimState.NormalizedTime = startOffset;
           return;
        }

        // An ArgumentException for a state missing from the controller is caught here, and the
        // steps below still run.
        try
        {
           InternalPlayAnimatorState(anim.AnimatorState, anim.IsLooping, startOffset);
        }
        catch (ArgumentException)
        {
        }
        currentAnim = anim;
        if (anim.MotionCurve != null)
        {
            // Reads the new state's length and loop flag, which are current because
            // InternalPlayAnimatorState already ran Animator.Update(0).
            AnimatorStateInfo currentStateInfo = Animator.GetCurrentAnimatorStateInfo(0);
            BaseController2D.PlayMotionCurve(anim.MotionCurve, currentStateInfo.length, currentStateInfo.loop, anim.IsMotionForced, anim.IsAccelerationIgnored);
        }
        TrackAnimTimedEvents(anim);
        ExecuteAnimPlayedEvents();
    }

    void InternalPlayAnimatorState(string animatorState, bool isLooping, float startOffset)
    {
        if (this.Animator == null)
        {
            return;
        }

        if (this.Animator.runtimeAnimatorController == null)
        {
            return;
        }

        // Stops the previous anim first, running its stopped events and clearing its timed events,
        // before the new state starts.
        CleanUpCurrentAnim();

        if (this.Animator.HasState(0, UnityEngine.Animator.StringToHash(animatorState)))
        {
            // Order of choice: an explicit offset wins; otherwise looping anims use Unity's
            // default, and non-looping ones restart at 0.
            if (startOffset != InvalidAnimStartOffset)
            {
                this.Animator.Play(animatorState, -1, startOffset);
            }
            else if (isLooping)
            {
                this.Animator.Play(animatorState);
            }
            else
            {
                // Theoretically we should need to kick off the animation at 0, that's the default
                this.Animator.Play(animatorState, -1, 0);
            }

            UpdateAnimatorFacingParams();

            // Have the animator handle the next frame so we know the state of the animation we just kicked off
            this.Animator.Update(0f);

            // lastDetectedLoop restarts at 0 so loop counting matches the fresh normalized time.
            this.isPlaying = true;
            this.lastDetectedLoop = 0;
        }
        else
        {
            throw new ArgumentException("Cannot play requested animation ({0}). Animation most likley not found in world object's Anim Template.");
        }
    }

    void CleanUpCurrentAnim()
    {
        if (this.currentAnim != null)
        {
            // Stopped events run before currentAnim is cleared, so they can still read the anim
            // being stopped.
            this.isPlaying = false;
            this.lastDetectedLoop = 0;
            if (BaseController2D != null)
            {
                BaseController2D.StopMotionCurve();
            }
            
            this.currentAnimationTimedEvents.Clear();
            ExecuteAnimStoppedEvents();
            this.currentAnim = null;
        }
    }
    
    void CheckAnimCompleted(AnimatorStateInfo currentAnimatorStateInfo)
    {
        // The integer part counts finished loops, e.g. 1.02 gives 1 > 0: a looping anim re-arms
        // its events, and a non-looping one is cleaned up and reports AnimationCompleted.
        int animationsCompleted = (int)currentAnimatorStateInfo.normalizedTime;
        if (animationsCompleted > lastDetectedLoop)
        {
            this.lastDetectedLoop = animationsCompleted;
            if (currentAnimatorStateInfo.loop)
            {
                if (this.sendsAnimationLoopCompletedMessage)
                {
                    SendMsg(new CommonMessages.AnimationLoopCompleted());
                }

                TrackAnimTimedEvents(this.currentAnim);
            }
            else
            {
                CleanUpCurrentAnim();
                SendMsg(new CommonMessages.AnimationCompleted());
            }
        }
    }
    #endregion
    
    #region Animation Events
    void TrackAnimTimedEvents(Anim animation)
    {
        this.currentAnimationTimedEvents.Clear();
        // Copies the template's list, so removing fired events never changes the Anim itself.
        this.currentAnimationTimedEvents.AddRange(animation.TimedEvents);
    }

    void ExecuteAnimPlayedEvents()
    {
        for (int i = 0; i < this.currentAnim.PlayedEvents.Count; i++)
        {
            this.currentAnim.PlayedEvents[i].Execute(this);
        }
    }

    void ExecuteAnimStoppedEvents()
    {
        for (int i = 0; i < this.currentAnim.StoppedEvents.Count; i++)
        {
            this.currentAnim.StoppedEvents[i].Execute(this);
        }
    }

    void ExecuteAnimTimedEvents(AnimatorStateInfo currentAnimatorStateInfo)
    {
        if (this.currentAnimationTimedEvents.Count > 0)
        {
            // The pooled list is freed here after all ready events ran.
            var readyEvents = CollectReadyAnimTimedEvents(currentAnimatorStateInfo);
            for (int i = 0; i < readyEvents.Count; i++)
            {
                readyEvents[i].Execute(this);
            }
            ListPool.Free(readyEvents);
        }
    }

    /// Finds the animation events that are ready to run at the current animation state
    List<AnimEvent> CollectReadyAnimTimedEvents(AnimatorStateInfo currentAnimatorStateInfo)
    {
        // Clip time in seconds within the current loop, capped at the end: normalized 2.3 with 2
        // loops done and a 2 s clip gives 0.6 s, while 3.1 caps to 1 × 2 = 2 s so every pending
        // event fires.
        float currentClipTime = Mathf.Min(currentAnimatorStateInfo.normalizedTime - lastDetectedLoop, 1f) * currentAnimatorStateInfo.length;

        var readyEvents = ListPool.Allocate<AnimEvent>();
        for (int i = 0; i < this.currentAnimationTimedEvents.Count; i++)
        {
            if (currentClipTime >= this.currentAnimationTimedEvents[i].Time)
            {
                readyEvents.Add(this.currentAnimationTimedEvents[i]);
                // Removing and stepping i back keeps the next event from being skipped and makes
                // each event fire once per loop.
                this.currentAnimationTimedEvents.RemoveAt(i);
                i--;
            }
        }

        return readyEvents;
    }

    #endregion

    #region Anim Template Animator Managment

    void AssignAnimTemplateAnimatorControllerToAnimator()
    {
        if (this.Animator != null)
        {
            // Playback is stopped before the controller is replaced with the template's generated
            // one.
            this.Animator.StopPlayback();
            this.Animator.runtimeAnimatorController = this.currentAnimTemplate.GeneratedController;
        }
    }

    #endregion

}
