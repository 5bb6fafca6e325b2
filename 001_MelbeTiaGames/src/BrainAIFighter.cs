/*
 * Drives a Fighter with a goal stack and a hierarchical state machine. On each Brain update the
 * Normal state drops targets that are no longer valid and then runs ProcessGoals. ProcessGoals
 * sends AddGoals, which replaces the stack with a kill, chase, non-aggro attack or wander goal, in
 * that priority order. Reevaluate begins the top goal, and PerformingTask takes the goal's next
 * task, resolves any decision tasks and moves to a sub-state for the task type. Every sub-state
 * ends through OnTaskFinished, which pops finished goals. BindToObject must run before any attack
 * check, because it fills attackTable and the cooldown timers those checks index.
 */
using System;
using System.Collections.Generic;
using MelbeTiaGames.StateMachine;
using MelbeTiaGames.Tools;
using UnityEngine;
using UnityEngine.Assertions;

public partial class BrainAIFighter : Brain
{
    /// <summary>
    /// Chase distance reported by ChooseChaseDistance when the fighter has no entries in
    /// attackTable.
    /// </summary>
    public const float DefaultChaseDistance = 16f;
    /// <summary>
    /// Length of the reusable lineOfSightHits buffer, which bounds how many line-cast hits one LOS
    /// test can write and examine.
    /// </summary>
    private const int MaxNumLOSHitsToReport = 16;

    [Header("BrainAIFighter")]
    [SerializeField]
    [Tooltip("Information that the AI uses to control this Fighter.")]
    private AIInfo aiInfo;

    [SerializeField]
    [Tooltip("The HitMask to cast against for LOS tests used during navigation (e.g. picking wander destination).")]
    private HitMask navigationLOSHitMask;

    [SerializeField]
    [Tooltip("The HitMask to cast against for LOS tests used for acquiring targets.")]
    private HitMask targetingLOSHitMask;

    /// <summary>
    /// Buffer allocated once in Initialize and reused by every line cast, so LOS tests allocate no
    /// per-call arrays.
    /// </summary>
    private RaycastHit2D[] lineOfSightHits;
    /// <summary>
    /// Cleared when the controlled object enters its own HomeZone. No member shown here sets it to
    /// true.
    /// </summary>
    private bool isOutOfHomeZone;
    /// <summary>
    /// Goals waiting to be performed. The top of the stack is the goal Reevaluate begins, and
    /// TryAddGoal replaces the whole stack rather than stacking on it.
    /// </summary>
    private Stack<Goal> goals;
    /// <summary>
    /// Goal that has been begun. ProcessGoals compares it with goals.Peek() to spot when AddGoals
    /// has replaced the top goal.
    /// </summary>
    private Goal currentGoal;
    /// <summary>
    /// Task taken from currentGoal in PerformingTask.Enter. PerformingTask.Exit resets it to null,
    /// and SendMsg checks it for TaskCustom completion messages.
    /// </summary>
    private Task currentTask;
    /// <summary>
    /// While true, ProcessGoals does not send AddGoals. ProcessGoals resets it to false whenever
    /// the stack becomes empty.
    /// </summary>
    private bool isGoalListLockedHACK;
    /// <summary>
    /// Gate for ProcessGoals, which does nothing while this is false. It is set by the SetEngaged
    /// message.
    /// </summary>
    private bool isEngaged;
    /// <summary>
    /// Opponents that passed CanObjectBeTargeted when they were added. UpdatePotentialTargets
    /// re-checks them on every update and drops any that fail.
    /// </summary>
    private List<WorldObject> potentialTargets;
    /// <summary>
    /// Attacks this fighter actually owns, keyed by Fighter.AttackType value and filled in
    /// SetupAttackTracking.
    /// </summary>
    private Dictionary<Enum, Attack> attackTable;
    /// <summary>
    /// Time since each attack was last used, keyed by the enum value's ToString(). An attack is off
    /// cooldown once this time reaches its AIAttackInfo.CoolDown.
    /// </summary>
    private TimeSinceSet timeSinceAttackCooldowns;
    /// <summary>
    /// True only when LateInitialize created the HomeZone itself, so OnDestroy destroys that zone's
    /// GameObject only in that case.
    /// </summary>
    private bool shouldCleanupHomeZone;
    /// <summary>
    /// Child trigger whose radius is AggroProximity. It is rebuilt on each BindToObject.
    /// </summary>
    private GameObject aggroProximityObject;
    /// <summary>
    /// Last chosen wander destination. TopDown2DVector.Infinity means there is none to resume.
    /// </summary>
    private TopDown2DVector cachedWanderDestination;
    /// <summary>
    /// Direction that LookAround pushes into MoveDirection and FaceDirection on every update,
    /// picked anew each time the facing timer fires.
    /// </summary>
    private Vector2 desiredLookAroundFaceDirection;
    /// <summary>
    /// Created the first time a navigation task with a path is entered, then reused.
    /// </summary>
    private PathFollower navigationPathFollower;
    /// <summary>
    /// Transform position from the previous navigation update, used to detect a fighter that is not
    /// moving.
    /// </summary>
    private Vector3 prevNavigationPosition;

    /// <summary>
    /// Target of the current goal. It is null when there is no goal or the goal does not carry a
    /// target.
    /// </summary>
    public virtual WorldObject CurrentTarget
    {
        get
        {
            if (this.currentGoal is GoalWithTarget)
            {
                return (this.currentGoal as GoalWithTarget).Target;
            }

            return null;
        }
    }

    /// <summary>
    /// Updated by CacheLastKnownTargetPosition while attacking. It keeps its old value when
    /// CurrentTarget is null.
    /// </summary>
    public TopDown2DVector LastKnownTargetPosition { get; private set; }

    public bool IsOutOfHomeZone
    {
        get { return this.isOutOfHomeZone; }
    }

    public HomeZone HomeZone { get; private set; }

    protected virtual AIInfo AiInfo
    {
        get { return this.aiInfo; }
    }

    protected Node NavMarker { get; private set; }

    protected List<WorldObject> PotentialTargets
    {
        get
        {
            return this.potentialTargets;
        }
    }

    protected Stack<Goal> Goals
    {
        get { return this.goals; }
    }

    protected Goal CurrentGoal
    {
        get { return this.currentGoal; }
    }

    protected bool IsEngaged
    {
        get { return this.isEngaged; }
    }

    protected bool IsGoalListLockedHACK
    {
        get
        {
            return this.isGoalListLockedHACK;
        }

        set
        {
            this.isGoalListLockedHACK = value;
        }
    }

    /// <summary>
    /// Builds a new GoalWander on each read, so two reads never return the same instance.
    /// </summary>
    protected virtual Goal WanderGoal
    {
        get { return new GoalWander(this, this.AiInfo.WanderConfig); }
    }

    /// <summary>
    /// Null-safe, so it is false both before Initialize allocates the stack and when the stack is
    /// empty.
    /// </summary>
    protected bool HasGoalsToPerform
    {
        get
        {
            return this.goals != null && this.goals.Count > 0;
        }
    }

    /// <summary>
    /// After the base dispatch, finishes a running TaskCustom when the sent message type is one of
    /// its completion types. The TaskCustomCompleted message this raises goes back through SendMsg,
    /// which is then checked against the same task.
    /// </summary>
    public override void SendMsg<T>(T msg)
    {
        base.SendMsg(msg);
        var task = this.currentTask as TaskCustom;
        if (task != null && task.IsCompletionMsg(typeof(T)))
        {
            this.SendTaskCompletedMessage();
        }
    }

    private void SendTaskCompletedMessage()
    {
        this.SendMsg(new BrainAIFighter.Notify.TaskCustomCompleted());
    }

    /// <summary>
    /// The base binding runs first because the rest reads ControlledObject. Attack tracking is
    /// rebuilt for the newly bound fighter.
    /// </summary>
    public override void BindToObject(WorldObject controlledObject)
    {
        base.BindToObject(controlledObject);
        this.SetupAttackTracking();

        // A proximity trigger is built only when aggro is enabled and the radius is positive. An
        // AggroProximity of 0 means damage is the only aggro source.
        if (this.AiInfo.CanAggro && this.AiInfo.AggroProximity > 0)
        {
            // Destroys the trigger from an earlier binding so each fighter keeps a single trigger.
            if (this.aggroProximityObject != null)
            {
                GameObject.Destroy(this.aggroProximityObject);
            }

            this.aggroProximityObject = new GameObject("AggroProximity");
            // Parented without keeping world position (false), so the circle stays centred on the
            // controlled object.
            this.aggroProximityObject.transform.SetParent(this.ControlledObject.transform, false);
            // The dedicated layer decides which colliders can reach OnAggroProximityStay.
            this.aggroProximityObject.layer = (int)GameLayer.AggroProximity;
            var proxCollider = this.aggroProximityObject.AddComponent<CircleCollider2D>();
            proxCollider.radius = this.AiInfo.AggroProximity;
            proxCollider.isTrigger = true;
            var trigger = Trigger.CreateComponent(this.aggroProximityObject);
            // The stay event fires repeatedly while an opponent remains inside the circle.
            // TryAddOpponentToTargetList ignores duplicates, so repeats are harmless.
            trigger.StayEvent.AddListener(this.OnAggroProximityStay);
        }
    }

    /// <summary>
    /// Sets the HomeZone the AI wants to use.
    /// </summary>
    /// <param name="homeZone">Home zone.</param>
    public void SetHomeZone(HomeZone homeZone)
    {
        // Cleanup from old HomeZone
        if (this.HomeZone != null)
        {
            // Stops notifications from the old zone and detaches it, keeping its world position.
            this.HomeZone.NotificationListeners.RemoveListener(this);
            this.HomeZone.transform.SetParent(null, worldPositionStays: true);
        }

        // Set up new HomeZone settings
        this.HomeZone = homeZone;

        // The zone is parented to the fighter's parent rather than to the fighter, so it does not
        // move as the fighter walks.
        homeZone.transform.SetParent(this.ControlledObject.transform.parent, worldPositionStays: true);

        this.HomeZone.NotificationListeners.AddListener(this);
    }

    /// <summary>
    /// Advances every attack cooldown timer by dT before the base update logic runs.
    /// </summary>
    public override void PreUpdate(float dT)
    {
        base.PreUpdate(dT);

        this.timeSinceAttackCooldowns.Update(dT);
    }

    /// <summary>
    /// Rejects a goal that is already on the stack or already complete. Otherwise the stack is
    /// cleared and the goal becomes its only entry. For example, with a wander goal on the stack,
    /// adding a new kill goal leaves only the kill goal.
    /// </summary>
    public bool TryAddGoal(Goal newGoal)
    {
        if (!this.goals.Contains(newGoal) && !newGoal.IsComplete())
        {
            this.goals.Clear();
            this.goals.Push(newGoal);
            return true;
        }

        return false;
    }

    /// <summary>
    /// Checks run cheapest first, with the line cast last. A missing HomeZone, null or inactive
    /// target, non-Fighter or untargetable fighter, or non-opponent team rejects the target before
    /// the line cast is made.
    /// </summary>
    public virtual bool CanObjectBeTargeted(WorldObject target)
    {
        if (this.HomeZone == null || target == null)
        {
            return false;
        }

        if (!target.gameObject.activeInHierarchy)
        {
            return false;
        }

        var targetFighter = target as Fighter;
        if (targetFighter == null || !targetFighter.IsTargetable())
        {
            return false;
        }

        // TeamUser is fetched with GetExpectedComponent, so the controlled object is expected to
        // carry one.
        if (!targetFighter.TeamUser.IsOpponentOf(this.ControlledObject.GetExpectedComponent<TeamUser>()))
        {
            return false;
        }

        // Line of sight is measured from this fighter's physics transform to the target root's
        // top-down position, and trigger colliders count as blockers.
        if (!this.DoesControlledObjectHaveLOSTo(target.Root.TopDownPosition, this.targetingLOSHitMask, true))
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Collections and the hit buffer are allocated before base.Initialize runs. The wander cache
    /// starts as Infinity, meaning there is nothing to resume.
    /// </summary>
    protected override void Initialize()
    {
        this.goals = new Stack<Goal>();
        this.potentialTargets = new List<WorldObject>();
        this.lineOfSightHits = new RaycastHit2D[MaxNumLOSHitsToReport];
        this.cachedWanderDestination = TopDown2DVector.Infinity;

        base.Initialize();
    }

    protected override void LateInitialize()
    {
        if (this.HomeZone == null)
        {
            // A radius of 0 or less falls back to the default. For example, HomeZoneRadius 0 gives
            // a zone of radius 40.
            var innerHomeZoneRadius = this.AiInfo.HomeZoneRadius > 0 ? 
                this.AiInfo.HomeZoneRadius : BrainAIFighter.AIInfo.DefaultHomeZoneRadius;
            // The fallback zone is centred where the fighter is when LateInitialize runs.
            HomeZone homeZone = HomeZone.CreateNewHomeZoneAt(this.ControlledObject.Root.TopDownPosition, innerHomeZoneRadius);
            this.SetHomeZone(homeZone);
            // Marks the zone as owned by this brain so OnDestroy destroys it.
            this.shouldCleanupHomeZone = true;
        }

        base.LateInitialize();
    }

    /// <summary>
    /// Stops listening to the HomeZone and destroys it only if this brain created it. Also destroys
    /// any NavMarker made by CreateNavMarker.
    /// </summary>
    protected override void OnDestroy()
    {
        base.OnDestroy();
        if (this.HomeZone != null)
        {
            this.HomeZone.NotificationListeners.RemoveListener(this);
            if (this.shouldCleanupHomeZone)
            {
                GameObject.Destroy(this.HomeZone.gameObject);
            }

            this.HomeZone = null;
        }

        if (this.NavMarker != null)
        {
            GameObject.Destroy(this.NavMarker.gameObject);
            this.NavMarker = null;
        }
    }

    /// <summary>
    /// Replaces the fighter's desired input with a new default Fighter.Desired.
    /// </summary>
    protected override void ResetDesiredVars()
    {
        ((Fighter)this.ControlledObject).WantsTo = new Fighter.Desired();
    }

    /// <summary>
    /// Does nothing when a NavMarker already exists. The marker GameObject is created at the scene
    /// root, not under the fighter.
    /// </summary>
    protected void CreateNavMarker()
    {
        if (this.NavMarker != null)
        {
            return;
        }

        GameObject goNavMarker = new GameObject(this.name + "_NavMarker");
        this.NavMarker = goNavMarker.AddComponent<Node>();
    }

    /// <summary>
    /// Override point for the goal AddGoals pushes when an attack is available against a target.
    /// </summary>
    protected virtual Goal GetKillGoalForTarget(WorldObject target)
    {
        return new GoalKillObject(this, target);
    }

    /// <summary>
    /// Hook called on AttackStarted with the attack's enum. It does nothing by default.
    /// </summary>
    protected virtual void ConfigureFighterForAttack(Enum attackType)
    {
    }

    /// <summary>
    /// Leaves LastKnownTargetPosition unchanged when there is no current target.
    /// </summary>
    protected virtual void CacheLastKnownTargetPosition()
    {
        if (this.CurrentTarget != null)
        {
            this.LastKnownTargetPosition = this.CurrentTarget.Root.TopDownPosition;
        }
    }

    /// <summary>
    /// Does nothing unless an attack is in progress and a target exists. Move and face directions
    /// are both set to the unit vector from this fighter toward the target.
    /// </summary>
    protected virtual void UpdateDirectionForCurrentAttack()
    {
        var fighter = ((Fighter)this.ControlledObject);
        if (fighter.CurrentAttack == null)
        {
            return;
        }

        if (this.CurrentTarget != null)
        {
            Vector2 vecFromTarget = (this.CurrentTarget.Root.TopDownPosition - fighter.Root.TopDownPosition).GameSpaceXY.normalized;
            fighter.WantsTo.MoveDirection = vecFromTarget;
            fighter.WantsTo.FaceDirection = vecFromTarget;
        }
    }

    /// <summary>
    /// Moves at full throttle while the target is at or beyond the attack's MaxRange and stops
    /// inside it. For example, with MaxRange 3 and a target 4 away, 16 &gt;= 9 gives throttle 1,
    /// while a target 2 away gives 4 &lt; 9 and throttle 0.
    /// </summary>
    protected virtual void UpdateThrottleForCurrentAttack()
    {
        var fighter = ((Fighter)this.ControlledObject);
        if (fighter.CurrentAttack == null)
        {
            return;
        }

        if (this.CurrentTarget != null)
        {
            if ((this.CurrentTarget.Root.TopDownPosition - fighter.Root.TopDownPosition).GameSpaceXY.sqrMagnitude >=
                MathfUtilities.Sqr(fighter.CurrentAttack.AIAttackInfo.MaxRange))
            {
                fighter.WantsTo.MoveThrottle = 1;
            }
            else
            {
                fighter.WantsTo.MoveThrottle = 0;
            }
        }
    }

    /// <summary>
    /// Takes the heading from the fighter toward the HomeZone centre and turns it 30 to 135 degrees
    /// to a random side. The point is then placed from the zone centre at a random distance between
    /// half and all of InnerRadius. For example, with InnerRadius 40 the point lies 20 to 40 units
    /// from the centre.
    /// </summary>
    protected virtual Vector2 GenerateWanderDestination(float exhaustedAttemptPercentage)
    {
        // Note: HomeZone uses the top down position xy for its calculations!
        var myRoot = this.ControlledObject;
        // Find where we are from the zone to make sure we pick a destination that won't be more out of bounds
        var homeZone = this.HomeZone;
        // Positions are taken in game-space XY, matching how HomeZone measures.
        var outwardHeading = Vector2Utilities.GetHeadingFromDirection((homeZone.Root.TopDownPosition.GameSpaceXY - myRoot.Root.TopDownPosition.GameSpaceXY).normalized);

        var minWanderOffset = 30f;
        var maxWanderOffset = 135f;

        var wanderOffsetDegrees = UnityEngine.Random.Range(minWanderOffset, maxWanderOffset);
        // RandomChance(50) picks either side with even odds, so destinations spread on both sides
        // of that heading.
        var vecWanderDir = Vector2Utilities.GetDirectionFromHeading(RandomUtilities.RandomChance(50) ? outwardHeading + wanderOffsetDegrees : outwardHeading - wanderOffsetDegrees);
        var wanderDistance = UnityEngine.Random.Range(homeZone.InnerRadius * 0.5f, homeZone.InnerRadius);
        // The offset is added to the zone centre, not to the fighter's position.
        return homeZone.Root.TopDownPosition.GameSpaceVector + (wanderDistance * (Vector3)vecWanderDir);
    }

    /// <summary>
    /// Walks every Fighter.AttackType value and keeps only those for which the fighter returns an
    /// Attack. Unsupported types never appear in attackTable.
    /// </summary>
    private void SetupAttackTracking()
    {
        this.attackTable = new Dictionary<Enum, Attack>();
        this.timeSinceAttackCooldowns = new TimeSinceSet();
        var fighter = ((Fighter)this.ControlledObject);
        var attackValues = Enum.GetValues(typeof(Fighter.AttackType));
        for (int attackIndex = 0; attackIndex < attackValues.Length; attackIndex++)
        {
            Enum attackType = (Enum)attackValues.GetValue(attackIndex);
            var validAttack = fighter.GetAttackByType(attackType);
            if (validAttack != null)
            {
                this.attackTable.Add(attackType, validAttack);
            }
        }

        // Initialize with all the abilities having been used (with no extra time accrued on them).
        this.SetAttackCooldownsAsComplete();
    }

    /// <summary>
    /// Sets each timer to CoolDown plus the offset. A negative offset delays readiness. For
    /// example, CoolDown 2 and offset -0.5 give 1.5, so the attack becomes ready 0.5 s later.
    /// </summary>
    private void SetAttackCooldownsAsComplete(float completionOffsetSeconds = 0.0f)
    {
        foreach (var pair in this.attackTable)
        {
            this.timeSinceAttackCooldowns[pair.Key.ToString()] = pair.Value.AIAttackInfo.CoolDown + completionOffsetSeconds;
        }
    }

    /// <summary>
    /// Needs both the fighter's own CanAttack and at least one usable entry in attackTable.
    /// </summary>
    private bool CanFighterPerformAnAttack(WorldObject target)
    {
        return ((Fighter)this.ControlledObject).CanAttack() && this.IsAnAttackAvailableToPerform(target);
    }

    /// <summary>
    /// An attack counts when it is off cooldown and either reaches the target or CanChase is set. A
    /// null target always reaches, because IsTargetInRangeForAttack is given true for that case.
    /// </summary>
    private bool IsAnAttackAvailableToPerform(WorldObject target)
    {
        foreach (var pair in this.attackTable)
        {
            var attack = pair.Value;
            if (this.IsAttackOnCooldown(pair.Key))
            {
                // Skip this attack; it's on cooldown.
                continue;
            }

            // Return true if either the target is within this Attack's range, or if it's a chasable attack.
            if (this.IsTargetInRangeForAttack(target, attack, true) || this.AiInfo.CanChase)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Uses the dictionary indexer, so an attack type missing from attackTable throws rather than
    /// returning false.
    /// </summary>
    private bool IsAttackOnCooldown(Enum attackType)
    {
        var attack = this.attackTable[attackType];
        return this.timeSinceAttackCooldowns[attackType.ToString()] < attack.AIAttackInfo.CoolDown;
    }

    /// <summary>
    /// MaxRange &lt;= 0 means unlimited range and returns true even without a target. Otherwise a
    /// null or destroyed target returns valueForNullTarget, and a real target is compared by
    /// squared distance, e.g. MaxRange 5 accepts squared distances up to 25.
    /// </summary>
    private bool IsTargetInRangeForAttack(WorldObject target, Attack attack, bool valueForNullTarget)
    {
        if (attack.AIAttackInfo.MaxRange <= 0)
        {
            // Attack doesn't have range, so let it use a targetless attack; it has unlimited range.
            return true;
        }
        else if (!target)
        {
            // No target, so use the passed in value.
            return valueForNullTarget;
        }
        else
        {
            float sqrDistanceToTarget = (target.Root.TopDownPosition.GameSpaceXY - this.ControlledObject.Root.TopDownPosition.GameSpaceXY).sqrMagnitude;
            return sqrDistanceToTarget <= MathfUtilities.Sqr(attack.AIAttackInfo.MaxRange);
        }
    }

    /// <summary>
    /// Casts from the fighter's physics transform toward the destination. Any hit with a collider
    /// blocks the view, except hits at fraction ~0, which come from colliders the cast starts
    /// inside.
    /// </summary>
    private bool DoesControlledObjectHaveLOSTo(TopDown2DVector destination, HitMask hitMask, bool hitTriggers)
    {
        if (hitMask == null)
        {
            return true;
        }

        var myBC = this.ControlledObject.GetComponent<BaseController2D>();
        Vector2 sourcePosition = myBC.PhysicsTransform.position;
        Vector2 destinationVector = destination.WorldSpaceVector;

        int numCollisions = RBPhysics2D.LineCastNonAlloc(
            sourcePosition,
            destinationVector,
            this.lineOfSightHits,
            (int)hitMask.Mask,
            hitTriggers);

        for (int i = 0; i < numCollisions; i++)
        {
            // If we are closer than our destination, we are blocked from LOS to the target
            // Note: we'll accept the blocking collider if we are inside of him, otherwise we will
            // run away from the target and get stuck in some badly timed Raycasts.
            if (!Mathf.Approximately(this.lineOfSightHits[i].fraction, 0) && this.lineOfSightHits[i].collider != null)
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Walks by index and steps back after each RemoveAt so the element that shifts into the
    /// removed slot is still checked.
    /// </summary>
    private void UpdatePotentialTargets()
    {
        // Remove all the targets that are pending removal (disable, destroyed, etc.)
        for (int i = 0; i < this.potentialTargets.Count; ++i)
        {
            WorldObject target = this.potentialTargets[i];
            if (!this.CanObjectBeTargeted(target))
            {
                this.potentialTargets.RemoveAt(i);
                --i;
            }
        }
    }

    /// <summary>
    /// Resolves the collider to its master WorldObject and offers it as a target.
    /// </summary>
    private void OnAggroProximityStay(Collider2D other)
    {
        this.TryAddOpponentToTargetList(other.GetMasterWorldObject());
    }

    /// <summary>
    /// Duplicates are skipped with List.Contains before the full targetability test runs.
    /// </summary>
    private void TryAddOpponentToTargetList(WorldObject otherGameObject)
    {
        // Note: Not using ContainsGameObject because of a stack overflow issue hit when this happens during a Unity event
        if (!this.potentialTargets.Contains(otherGameObject) && this.CanObjectBeTargeted(otherGameObject))
        {
            this.potentialTargets.Add(otherGameObject);
        }
    }

    /// <summary>
    /// Does nothing when the opponent is not in the list.
    /// </summary>
    private void RemoveOpponentFromTargetList(WorldObject opponent)
    {
        if (this.potentialTargets.Contains(opponent))
        {
            this.potentialTargets.Remove(opponent);
        }
    }

    /// <summary>
    /// Clears the wander cache only when the abandoned goal is a wander, so a later wander starts
    /// fresh. Potential targets are dropped too and must be re-acquired by aggro or damage.
    /// </summary>
    private void ClearAllGoals()
    {
        if (this.currentGoal is GoalWander)
        {
            this.cachedWanderDestination = TopDown2DVector.Infinity;
        }

        this.goals.Clear();
        this.currentGoal = null;
        this.PotentialTargets.Clear();
    }

    /// <summary>
    /// Serialized AI settings. The ConditionalShow attributes tie each dependent field to its
    /// enabling bool in the inspector.
    /// </summary>
    [Serializable]
    public class AIInfo
    {
        /// <summary>
        /// Used by LateInitialize when homeZoneRadius is 0 or negative.
        /// </summary>
        public const float DefaultHomeZoneRadius = 40;

        [SerializeField]
        [BackingFieldTooltip]
        private float homeZoneRadius;

        [SerializeField]
        [BackingFieldTooltip]
        private bool canAttackNonAggro;

        [SerializeField]
        [Tooltip("The config that determines how the AI should tell this Fighter to attack when not aggro'd.")]
        [ConditionalShow("canAttackNonAggro", true)]
        private GoalAttackNonAggro.Config attackNonAggroConfig;

        [SerializeField]
        [BackingFieldTooltip]
        private bool canAggro;

        [SerializeField]
        [Tooltip("Distance from the AI that they will aggro onto an opponent.")]
        [ConditionalShow("canAggro", true)]
        private float aggroProximity;

        [SerializeField]
        [BackingFieldTooltip]
        [ConditionalShow("canAggro", true)]
        private bool canChase;

        [SerializeField]
        [BackingFieldTooltip]
        private bool canWander;

        [SerializeField]
        [Tooltip("A config that determines how the AI should tell this Fighter to wander.")]
        [ConditionalShow("canWander", true)]
        private GoalWander.Config wanderConfig;

        [SerializeField]
        [Tooltip("If checked, the AI will resume its previous wander (instead of starting a new one) when interrupted.")]
        [ConditionalShow("canWander", true)]
        private bool shouldResumeInterruptedWanders;

        public float HomeZoneRadius
        {
            get
            {
                return this.homeZoneRadius;
            }
        }

        public bool CanAttackNonAggro
        {
            get
            {
                return this.canAttackNonAggro;
            }
        }

        public GoalAttackNonAggro.Config AttackNonAggroConfig
        {
            get
            {
                return this.attackNonAggroConfig;
            }
        }

        public bool CanAggro
        {
            get
            {
                return this.canAggro;
            }
        }

        public float AggroProximity
        {
            get
            {
                return this.aggroProximity;
            }
        }

        public bool CanChase
        {
            get
            {
                return this.canChase;
            }
        }

        public bool CanWander
        {
            get
            {
                return this.canWander;
            }
        }

        public GoalWander.Config WanderConfig
        {
            get
            {
                return this.wanderConfig;
            }
        }

        public bool ShouldResumeInterruptedWanders
        {
            get
            {
                return this.shouldResumeInterruptedWanders;
            }
        }
    }

    /// <summary>
    /// Static Handle overloads react to notifications and messages by parameter type. Nested state
    /// classes refine this handling for the Normal state and its task sub-states.
    /// </summary>
    protected class BrainAIFighterStateMachine : Brain.BrainStateMachine
    {
        #region Notification handlers

        /// <summary>
        /// Acts only when the character is this brain's fighter. A brain without a zone adopts the
        /// one entered, and entering its own zone clears isOutOfHomeZone and reactivates the aggro
        /// trigger.
        /// </summary>
        private static void Handle(StateMachine.Instance instance, HomeZone.Notify.CharacterEnteredHomeZone notify)
        {
            var brain = (BrainAIFighter)instance.User;
            if (notify.Character == brain.ControlledObject)
            {
                if (brain.HomeZone == null)
                {
                    brain.HomeZone = notify.HomeZone;
                    brain.HomeZone.NotificationListeners.AddListener(brain);
                }

                if (brain.HomeZone == notify.HomeZone)
                {
                    brain.isOutOfHomeZone = false;
                }

                if (brain.aggroProximityObject != null)
                {
                    brain.aggroProximityObject.SetActive(true);
                }
            }
        }

        private static void Handle(StateMachine.Instance instance, HomeZone.Notify.CharacterLeftHomeZone notify)
        {
            // Don't do anything here - we want the AI to keep picking the best target given their surroundings,
            // and not break off to go chase back in!
        }

        /// <summary>
        /// Any damage whose owner has a WorldObject is offered as a target when aggro is enabled.
        /// That owner must still pass CanObjectBeTargeted.
        /// </summary>
        private static void Handle(StateMachine.Instance instance, Health.Notify.DamageReceived notify)
        {
            var brain = (BrainAIFighter)instance.User;
            if (brain.AiInfo.CanAggro && notify.ReceivedDamage.Owner.WorldObject != null)
            {
                brain.TryAddOpponentToTargetList(notify.ReceivedDamage.Owner.WorldObject);
            }
        }

        /// <summary>
        /// Only the death of this brain's own fighter moves the machine to Destroy.
        /// </summary>
        private static void Handle(StateMachine.Instance instance, Character.Notify.Dying notify)
        {
            var user = (BrainAIFighter)instance.User;
            if (user.ControlledObject == notify.Character)
            {
                instance.ChangeState<Destroy>();
            }
        }

        #endregion Notification handlers

        #region Message handlers

        /// <summary>
        /// Stores the flag that Normal's SetEngaged handler reads after passing the message on.
        /// </summary>
        private static void Handle(StateMachine.Instance instance, BrainAIFighter.Messages.SetEngaged msg)
        {
            var brain = (BrainAIFighter)instance.User;
            brain.isEngaged = msg.Engaged;
        }

        #endregion Message handlers

        /// <summary>
        /// A finished wander has nothing to resume, so the cached destination is reset.
        /// </summary>
        private static void Handle(StateMachine.Instance instance, BrainAIFighter.Notify.GoalCompleted msg)
        {
            if (msg.Goal is GoalWander)
            {
                var brain = (BrainAIFighter)instance.User;
                brain.cachedWanderDestination = TopDown2DVector.Infinity;
            }
        }

        /// <summary>
        /// Top-level active state. Its nested states sequence goals and tasks.
        /// </summary>
        protected class Normal : Brain.BrainStateMachine.Normal
        {
            /// <summary>
            /// Waits for a HomeZone when none exists, because wander and flee decisions read it.
            /// Otherwise it goes straight to waiting for goals.
            /// </summary>
            private static new void Enter(StateMachine.Instance instance)
            {
                var user = (BrainAIFighter)instance.User;
                if (user.HomeZone == null)
                {
                    instance.ChangeState<WaitForHomeZone>();
                }
                else
                {
                    instance.ChangeState<WaitForAvailableGoals>();
                }
            }

            #region Message handlers

            /// <summary>
            /// Picks the first attack not on cooldown in dictionary enumeration order. If every
            /// attack is cooling down, WasDecisionMade is left unset.
            /// </summary>
            private static void Handle(StateMachine.Instance instance, Messages.ChooseAttack msg)
            {
                var brain = (BrainAIFighter)instance.User;
                foreach (var entry in brain.attackTable)
                {
                    if (brain.IsAttackOnCooldown(entry.Key))
                    {
                        continue;
                    }

                    msg.DecisionResults.ChosenAttackEnum = entry.Key;
                    msg.DecisionResults.ChosenAttack = entry.Value;
                    msg.DecisionResults.WasDecisionMade = true;
                    return;
                }
            }

            /// <summary>
            /// Uses the MaxRange of the first attackTable entry regardless of cooldown. An empty
            /// table yields DefaultChaseDistance (16).
            /// </summary>
            private static void Handle(StateMachine.Instance instance, Messages.ChooseChaseDistance msg)
            {
                var brain = (BrainAIFighter)instance.User;
                foreach (var entry in brain.attackTable)
                {
                    msg.DecisionResults.ChaseDistance = entry.Value.AIAttackInfo.MaxRange;
                    msg.DecisionResults.WasDecisionMade = true;
                    return;
                }

                msg.DecisionResults.ChaseDistance = DefaultChaseDistance;
                msg.DecisionResults.WasDecisionMade = true;
            }

            /// <summary>
            /// Resumes a cached destination when that option is set. Otherwise it tries up to ten
            /// random points and accepts the first whose wall-adjusted point has navigation LOS,
            /// falling back to the zone centre on the eleventh attempt.
            /// </summary>
            private static void Handle(StateMachine.Instance instance, Messages.ChooseWanderDestination msg)
            {
                var brain = (BrainAIFighter)instance.User;

                // If we are to resume the wander, and there is a cached wander (from a previous goal list),
                // pick that destination again.
                if (brain.AiInfo.ShouldResumeInterruptedWanders && !brain.cachedWanderDestination.Equals(TopDown2DVector.Infinity))
                {
                    msg.DecisionResults.WanderDestination = brain.cachedWanderDestination;
                    msg.DecisionResults.WasDecisionMade = true;
                    return;
                }

                // We need to pick a location!
                Vector2 generatedDestinationXY;
                bool destinationHasLOS;
                int numAttempts = 0;
                do
                {
                    ++numAttempts;
                    if (numAttempts > 10)
                    {
                        // Fail this wander - we couldn't find a valid LOS destination in a decent time.
                        // Go back to the home zone (we know it has LOS since we spawned there).
                        generatedDestinationXY = brain.HomeZone.Root.TopDownPosition.GameSpaceXY;
                        break;
                    }

                    generatedDestinationXY = brain.GenerateWanderDestination(numAttempts / 10);

                    // Adjust the destination so it's away from walls a bit based off the character's size
                    var collider = brain.ControlledObject.GetComponentInChildren<Collider2D>();
                    // The largest collider extent gives the push-away distance. For example,
                    // extents (0.5, 1, 0) push the tested point 1 unit.
                    Bounds bounds = collider.bounds;
                    Vector3 extents = bounds.extents;
                    float maxLength = Mathf.Max(extents.x, extents.y, extents.z);
                    // The push direction is the generated point's own normalized vector, taken
                    // from the coordinate origin.
                    Vector3 directionFromWall = generatedDestinationXY.normalized;
                    Vector2 adjustedDestinationXY = generatedDestinationXY + (Vector2)(directionFromWall * maxLength);

                    var adjustedTopDownPosition = new TopDown2DVector(adjustedDestinationXY, brain.HomeZone.Root.TopDownPosition.GameHeight);
                    // Only the adjusted point is LOS-tested, while the unadjusted point is what
                    // gets returned below.
                    destinationHasLOS = brain.DoesControlledObjectHaveLOSTo(adjustedTopDownPosition, brain.navigationLOSHitMask, hitTriggers: true);
                }
                while (!destinationHasLOS);

                // Height is taken from the HomeZone root so the destination sits at the zone's
                // level.
                msg.DecisionResults.WanderDestination = new TopDown2DVector(generatedDestinationXY, brain.HomeZone.Root.TopDownPosition.GameHeight);
                msg.DecisionResults.WasDecisionMade = true;

                // Cache the wander destination - if we're interrupted, we should try to pick this next time.
                brain.cachedWanderDestination = msg.DecisionResults.WanderDestination;
            }

            /// <summary>
            /// Aims from the flee target through the zone centre and places the destination that
            /// far past the centre. For example, inner radius 10 and outer radius 20 put it 15
            /// units beyond the centre, away from the target.
            /// </summary>
            private static void Handle(StateMachine.Instance instance, Messages.ChooseFleeDestination msg)
            {
                var brain = (BrainAIFighter)instance.User;
                var newDirectionXY = (brain.HomeZone.Root.TopDownPosition - msg.DecisionResults.FleeFromTarget.Root.TopDownPosition).GameSpaceVector.normalized;
                float averageHomeZoneRadius = (brain.HomeZone.InnerRadius + brain.HomeZone.OuterRadius) / 2;
                msg.DecisionResults.FleeDestination = new TopDown2DVector(brain.HomeZone.Root.TopDownPosition.GameSpaceVector + (newDirectionXY * averageHomeZoneRadius));
                msg.DecisionResults.WasDecisionMade = true;
            }

            /// <summary>
            /// The next handler runs first, then stale targets are pruned so goal selection only
            /// sees valid ones.
            /// </summary>
            private static void Handle(StateMachine.Instance instance, Brain.Messages.Update msg)
            {
                instance.StateNextHandler(ref msg);

                var brain = (BrainAIFighter)instance.User;

                brain.UpdatePotentialTargets();
                ProcessGoals(instance);
            }

            /// <summary>
            /// Processes the list of targets, and generates goals to pursue based off the available options.
            /// </summary>
            private static void Handle(StateMachine.Instance instance, BrainAIFighter.Messages.AddGoals msg)
            {
                var brain = (BrainAIFighter)instance.User;
                if (brain.AiInfo.CanAggro)
                {
                    // Loop through the target list to find a valid target.
                    foreach (var target in brain.potentialTargets)
                    {
                        // With CanChase set, CanFighterPerformAnAttack already succeeds for any
                        // off-cooldown attack, so the chase branch covers the case where every
                        // attack is cooling down or the fighter cannot attack.
                        if (brain.CanFighterPerformAnAttack(target))
                        {
                            Goal newAttackGoal = brain.GetKillGoalForTarget(target);
                            if (brain.TryAddGoal(newAttackGoal))
                            {
                                // Found a valid target; our work here is done.
                                break;
                            }
                        }
                        else if (brain.AiInfo.CanChase)
                        {
                            GoalChaseTarget newAttackGoal = new GoalChaseTarget(brain, target);
                            if (brain.TryAddGoal(newAttackGoal))
                            {
                                // Found a valid target; our work here is done.
                                break;
                            }
                        }
                    }
                }

                // The null target makes range checks pass, so this only needs an off-cooldown
                // attack and a fighter able to attack.
                if (!brain.HasGoalsToPerform && brain.AiInfo.CanAttackNonAggro && brain.CanFighterPerformAnAttack(null))
                {
                    GoalAttackNonAggro newAttackGoal = new GoalAttackNonAggro(brain, brain.AiInfo.AttackNonAggroConfig);
                    if (brain.TryAddGoal(newAttackGoal))
                    {
                        // Found something to do; our work here is done.
                        return;
                    }
                }

                if (!brain.HasGoalsToPerform && brain.AiInfo.CanWander)
                {
                    brain.TryAddGoal(brain.WanderGoal);
                }
            }

            /// <summary>
            /// Forgets the current goal and re-evaluates for another goal.
            /// </summary>
            private static void Handle(StateMachine.Instance instance, BrainAIFighter.Messages.ForgetCurrentGoal msg)
            {
                var brain = (BrainAIFighter)instance.User;
                brain.currentGoal = null;
                instance.ChangeState<Reevaluate>();
            }

            /// <summary>
            /// After the message is passed on, the stack and current goal are cleared. On engage
            /// the cooldowns are set 0.5 s short of complete, so no attack fires at once. On
            /// disengage the machine waits for goals.
            /// </summary>
            private static void Handle(StateMachine.Instance instance, BrainAIFighter.Messages.SetEngaged msg)
            {
                instance.StateNextHandler(ref msg);

                var brain = (BrainAIFighter)instance.User;
                brain.Goals.Clear();
                brain.currentGoal = null;

                if (brain.isEngaged)
                {
                    float initialDelay = 0.5f;
                    brain.SetAttackCooldownsAsComplete(-initialDelay);
                }
                else
                {
                    instance.ChangeState<WaitForAvailableGoals>();
                }
            }

            /// <summary>
            /// Removes every GoalWithTarget while keeping the order of the rest. Popping into a
            /// temporary stack and pushing back reverses the order twice.
            /// </summary>
            private static void Handle(StateMachine.Instance instance, Character.Notify.EnteredInvoluntaryState notify)
            {
                var brain = (BrainAIFighter)instance.User;
                var tempGoalStack = new Stack<Goal>();

                // Loop through the goal stack and remove all target-related goals since we are being interrupted.
                while (brain.Goals.Count > 0)
                {
                    var topOfStack = brain.Goals.Pop();
                    if (topOfStack as GoalWithTarget == null)
                    {
                        tempGoalStack.Push(topOfStack);
                    }
                }

                brain.Goals.Clear();

                // Put the items in the correct order.
                while (tempGoalStack.Count > 0)
                {
                    brain.Goals.Push(tempGoalStack.Pop());
                }

                // When the goal being performed was removed or is no longer on top, it is dropped
                // and the machine waits for new goals.
                if (brain.Goals.Count <= 0 || brain.Goals.Peek() != brain.currentGoal)
                {
                    brain.currentGoal = null;
                    instance.ChangeState<WaitForAvailableGoals>();
                }
            }

            #endregion Message handlers

            /// <summary>
            /// Does nothing with an empty stack. Otherwise it begins the top goal without popping
            /// it; goals are popped only once complete.
            /// </summary>
            private static void BeginNextGoal(StateMachine.Instance instance)
            {
                var brain = (BrainAIFighter)instance.User;
                if (!brain.HasGoalsToPerform)
                {
                    return;
                }

                brain.currentGoal = brain.goals.Peek();
                brain.currentGoal.Begin();
                instance.ChangeState<PerformingTask>();
            }

            /// <summary>
            /// Re-evaluates available fighter goals and tasks.
            /// </summary>
            private static void ProcessGoals(StateMachine.Instance instance)
            {
                var brain = (BrainAIFighter)instance.User;
                var fighter = (Fighter)brain.ControlledObject;
                if (!brain.isEngaged)
                {
                    return;
                }

                // Clear the task being performed if we are an involuntary state
                // Note: this is a bit of a hack for now until we create a goal that is interruptable.
                if (fighter.IsInInvoluntaryState)
                {
                    return;
                }

                if (!brain.HasGoalsToPerform)
                {
                    brain.IsGoalListLockedHACK = false;
                }

                // Generate new goals if the goal list's not locked.
                if (!brain.IsGoalListLockedHACK)
                {
                    brain.SendMsg(new BrainAIFighter.Messages.AddGoals());
                }

                if (brain.HasGoalsToPerform && brain.currentGoal != brain.goals.Peek())
                {
                    // The current goal is old (we added a new higher priority goal); start the new goal.
                    brain.currentGoal = null;
                }

                if (brain.currentGoal != null && brain.currentGoal.IsComplete())
                {
                    brain.goals.Pop();
                    brain.currentGoal = null;
                }

                bool currentTaskIsInterruptable = brain.currentTask == null || brain.currentTask.IsInterruptable;
                if (brain.currentGoal == null && brain.HasGoalsToPerform && currentTaskIsInterruptable)
                {
                    // We didn't have a goal, and there is a new goal to perform; start the new goal. 
                    instance.ChangeState<Reevaluate>();
                }
            }

            /// <summary>
            /// Routing state only. It waits when there are no goals, begins the top goal when none
            /// is current, and otherwise resumes PerformingTask.
            /// </summary>
            protected class Reevaluate : StateMachine.State
            {
                private static void Enter(StateMachine.Instance instance)
                {
                    var brain = (BrainAIFighter)instance.User;
                    if (!brain.HasGoalsToPerform)
                    {
                        instance.ChangeState<WaitForAvailableGoals>();
                    }
                    else
                    {
                        if (brain.currentGoal == null)
                        {
                            BeginNextGoal(instance);
                        }
                        else
                        {
                            instance.ChangeState<PerformingTask>();
                        }
                    }
                }
            }

            /// <summary>
            /// Polls every update until a HomeZone is assigned, for example by
            /// CharacterEnteredHomeZone.
            /// </summary>
            protected class WaitForHomeZone : StateMachine.State
            {
                private static void Handle(StateMachine.Instance instance, Brain.Messages.Update msg)
                {
                    var brain = (BrainAIFighter)instance.User;
                    if (brain.HomeZone != null)
                    {
                        instance.ChangeState<WaitForAvailableGoals>();
                    }
                }
            }

            protected class WaitForAvailableGoals : StateMachine.State
            {
                private static void Handle(StateMachine.Instance instance, Brain.Messages.Update msg)
                {
                    // Note: ProcessGoals should already be called before switching to this state, so processing goals
                    // here would always fail.
                    instance.StateNextHandler(ref msg);

                    var brain = (BrainAIFighter)instance.User;
                    if (brain.HasGoalsToPerform)
                    {
                        instance.ChangeState<Reevaluate>();
                    }
                }
            }

            /// <summary>
            /// Keeps an existing task, otherwise asks the goal for one. Decision tasks are resolved
            /// in a loop until a performable task appears, and a failed decision pops the goal and
            /// re-evaluates.
            /// </summary>
            protected class PerformingTask : StateMachine.State
            {
                private static void Enter(StateMachine.Instance instance)
                {
                    var brain = (BrainAIFighter)instance.User;
                    if (brain.currentTask == null)
                    {
                        brain.currentTask = brain.currentGoal.GetTaskToPerform();
                    }

                    while (brain.currentTask is IDecision)
                    {
                        if (((IDecision)brain.currentTask).MakeDecision(brain))
                        {
                            brain.currentGoal.CompleteCurrentTask();
                            brain.currentTask = brain.currentGoal.GetTaskToPerform();
                        }
                        else
                        {
                            // Shoot. This is bad - just reevaluate.
                            brain.goals.Pop();
                            brain.currentGoal = null;
                            instance.ChangeState<Reevaluate>();
                            return;
                        }
                    }

                    // A task that matches none of these types leaves the machine in PerformingTask
                    // with no sub-state.
                    if (brain.currentTask is TaskAttack)
                    {
                        instance.ChangeState<Attacking>();
                    }
                    else if (brain.currentTask is TaskLookAround)
                    {
                        instance.ChangeState<LookAround>();
                    }
                    else if (brain.currentTask is TaskNavToDestination)
                    {
                        instance.ChangeState<Navigating>();
                    }
                    else if (brain.currentTask is TaskWait)
                    {
                        instance.ChangeState<Waiting>();
                    }
                    else if (brain.currentTask is TaskCustom)
                    {
                        instance.ChangeState<CustomTask>();
                    }
                }

                /// <summary>
                /// Clearing the task makes the next PerformingTask.Enter ask the goal for a new
                /// one.
                /// </summary>
                private static void Exit(StateMachine.Instance instance)
                {
                    var brain = (BrainAIFighter)instance.User;
                    brain.currentTask = null;
                }

                /// <summary>
                /// Shared by every sub-state. It marks the current task done and pops the goal with
                /// a GoalCompleted message once the goal is complete, then always re-evaluates.
                /// </summary>
                private static void OnTaskFinished(StateMachine.Instance instance)
                {
                    var brain = (BrainAIFighter)instance.User;
                    if (brain.currentGoal != null)
                    {
                        brain.currentGoal.CompleteCurrentTask();
                        if (brain.currentGoal.IsComplete())
                        {
                            var completedGoal = brain.currentGoal;
                            brain.goals.Pop();
                            brain.currentGoal = null;
                            brain.SendMsg(new BrainAIFighter.Notify.GoalCompleted() { Goal = completedGoal });
                        }
                    }

                    instance.ChangeState<Reevaluate>();
                }

                /// <summary>
                /// Requests the attack from the task and steers toward the target while it runs.
                /// Exit restarts that attack's cooldown.
                /// </summary>
                protected class Attacking : StateMachine.State
                {
                    private static void Enter(StateMachine.Instance instance)
                    {
                        var brain = (BrainAIFighter)instance.User;
                        var fighter = (Fighter)brain.ControlledObject;
                        var taskAttack = (TaskAttack)brain.currentTask;
                        brain.CacheLastKnownTargetPosition();

                        fighter.WantsTo.Attack = true;
                        fighter.WantsTo.AttackType = taskAttack.AttackEnum;

                        // A task attack missing from attackTable throws here.
                        var attack = brain.attackTable[taskAttack.AttackEnum];
                        const bool valueForNullTarget = true;
                        // A null target counts as in range, so targetless attacks proceed.
                        if (!brain.IsTargetInRangeForAttack(brain.CurrentTarget, attack, valueForNullTarget))
                        {
                            // The target left attack range before we actually attacked
                            OnTaskFinished(instance);
                        }
                    }

                    /// <summary>
                    /// When the attack actually starts, the subclass can configure it, and then
                    /// direction and throttle are set right away instead of waiting for the next
                    /// update.
                    /// </summary>
                    private static void Handle(StateMachine.Instance instance, Fighter.Notify.AttackStarted notify)
                    {
                        var brain = (BrainAIFighter)instance.User;
                        brain.ConfigureFighterForAttack(notify.AttackType);
                        brain.UpdateDirectionForCurrentAttack();
                        brain.UpdateThrottleForCurrentAttack();
                    }

                    private static void Handle(StateMachine.Instance instance, Fighter.Notify.AttackCompleted notify)
                    {
                        OnTaskFinished(instance);
                    }

                    /// <summary>
                    /// Direction, throttle and the last known position are refreshed every update
                    /// before the message is passed on.
                    /// </summary>
                    private static void Handle(StateMachine.Instance instance, Brain.Messages.Update msg)
                    {
                        // Keep updating while we are attacking so we can look at
                        // OTHER attacks and target changes.
                        var brain = (BrainAIFighter)instance.User;
                        brain.CacheLastKnownTargetPosition();
                        brain.UpdateDirectionForCurrentAttack();
                        brain.UpdateThrottleForCurrentAttack();
                        instance.StateNextHandler(ref msg);
                    }

                    private static void Exit(StateMachine.Instance instance)
                    {
                        var brain = (BrainAIFighter)instance.User;
                        var fighter = (Fighter)brain.ControlledObject;
                        // The cooldown timer is reset before AttackType is cleared, because its
                        // key comes from that value.
                        brain.timeSinceAttackCooldowns[fighter.WantsTo.AttackType.ToString()] = 0;
                        fighter.WantsTo.Attack = false;
                        fighter.WantsTo.AttackType = null;
                        fighter.WantsTo.MoveThrottle = 0;
                    }
                }

                /// <summary>
                /// Turns the fighter for TotalDuration, choosing a new facing each time the
                /// per-facing timer fires.
                /// </summary>
                protected class LookAround : StateMachine.State
                {
                    private static void Enter(StateMachine.Instance instance)
                    {
                        var brain = (BrainAIFighter)instance.User;
                        var lookAround = (TaskLookAround)brain.currentTask;
                        brain.Timers.StartTimer(TimerIDs.TaskDurationComplete, lookAround.TotalDuration);
                        SetNewFacingAndTimer(instance);
                    }

                    private static void Exit(StateMachine.Instance instance)
                    {
                        var brain = (BrainAIFighter)instance.User;
                        // Both timers are stopped so neither fires after leaving the state.
                        brain.Timers.StopTimer(TimerIDs.TaskDurationComplete);
                        brain.Timers.StopTimer(TimerIDs.TaskLookAroundFacingComplete);
                    }

                    private static void Handle(StateMachine.Instance instance, CommonMessages.TimerCompleted msg)
                    {
                        switch (msg.TimerId)
                        {
                            case TimerIDs.TaskDurationComplete:
                                OnTaskFinished(instance);
                                break;
                            case TimerIDs.TaskLookAroundFacingComplete:
                                SetNewFacingAndTimer(instance);
                                break;
                            default:
                                // Timers this state does not own are passed to the next handler.
                                instance.StateNextHandler(ref msg);
                                break;
                        }
                    }

                    /// <summary>
                    /// We want to update every frame so we can look around smoothly.
                    /// </summary>
                    private static void Handle(StateMachine.Instance instance, Brain.Messages.Update msg)
                    {
                        var brain = (BrainAIFighter)instance.User;

                        var fighter = (Fighter)brain.ControlledObject;
                        fighter.WantsTo.MoveDirection = brain.desiredLookAroundFaceDirection;
                        fighter.WantsTo.FaceDirection = brain.desiredLookAroundFaceDirection;
                        instance.StateNextHandler(ref msg);
                    }

                    /// <summary>
                    /// One keeps the current facing, Two flips it, and Four or Eight pick a random
                    /// heading within 90 degrees of the reverse. Custom keeps the previous
                    /// direction. For example, with the fighter facing along heading 0, the new
                    /// heading lies between 90 and 270.
                    /// </summary>
                    private static void SetNewFacingAndTimer(StateMachine.Instance instance)
                    {
                        var brain = (BrainAIFighter)instance.User;
                        var fighter = (Fighter)brain.ControlledObject;
                        var lookAround = (TaskLookAround)brain.currentTask;
                        BlendDirectionStyle facingBlendMethod = fighter.FacingBlendType;
                        switch (facingBlendMethod)
                        {
                            case BlendDirectionStyle.One:
                                brain.desiredLookAroundFaceDirection = fighter.Root.FaceDirection;
                                break;
                            case BlendDirectionStyle.Two:
                                brain.desiredLookAroundFaceDirection = -fighter.Root.FaceDirection;
                                break;
                            case BlendDirectionStyle.Four:
                            case BlendDirectionStyle.Eight:
                                const float LookingBackwardAngle = 180f;
                                float oldHeading = Vector2Utilities.GetHeadingFromDirection(-fighter.Root.FaceDirection);
                                float newHeading = oldHeading + UnityEngine.Random.Range(-LookingBackwardAngle / 2, LookingBackwardAngle / 2);
                                var newSpriteFacing = Vector2Utilities.GetDirectionFromHeading(newHeading);
                                brain.desiredLookAroundFaceDirection = newSpriteFacing;
                                break;
                            case BlendDirectionStyle.Custom:
                                break;
                        }

                        // The timer restarts for every style, so re-picking continues until
                        // TaskDurationComplete fires.
                        brain.Timers.StartTimer(TimerIDs.TaskLookAroundFacingComplete, lookAround.GetNewFaceTime());
                    }
                }

                /// <summary>
                /// Moves toward the task's destination each update, optionally along a path. It
                /// ends on arrival, on timeout, or by clearing all goals when the fighter stops
                /// moving.
                /// </summary>
                protected class Navigating : StateMachine.State
                {
                    /// <summary>
                    /// Compares squared distances to avoid a square root. For example, a tolerance
                    /// of 0.5 accepts squared offsets up to 0.25, measured from the controller's
                    /// ground position.
                    /// </summary>
                    private static bool IsAtDestination(StateMachine.Instance instance)
                    {
                        var brain = (BrainAIFighter)instance.User;
                        var fighter = (Fighter)brain.ControlledObject;
                        var navToDestination = (TaskNavToDestination)brain.currentTask;
                        TopDown2DVector offsetXY = navToDestination.GetDestination(brain.navigationPathFollower) - fighter.BipedController.GroundPosition;
                        float sqrDistanceToDestination = offsetXY.SqrMagnitude;
                        float sqrTolerance = MathfUtilities.Sqr(navToDestination.DestinationTolerance);
                        return sqrDistanceToDestination <= sqrTolerance;
                    }

                    /// <summary>
                    /// Sets up the path follower when the task has a path, starts the optional
                    /// timeout, and zeroes the stuck timer.
                    /// </summary>
                    private static void Enter(StateMachine.Instance instance)
                    {
                        var brain = (BrainAIFighter)instance.User;

                        // Start navigation if using a path
                        var navToDestination = (TaskNavToDestination)brain.currentTask;
                        if (navToDestination.DestinationPath != null)
                        {
                            if (brain.navigationPathFollower == null)
                            {
                                brain.navigationPathFollower = new PathFollower();
                            }

                            brain.navigationPathFollower.Follow(navToDestination.DestinationPath, brain.ControlledObject.Root.TopDownPosition.WorldSpaceVector);
                            brain.navigationPathFollower.LoopForwards();
                        }

                        // If we have a timeout, start it now.
                        if (navToDestination.OptionalTimeout > 0)
                        {
                            // Shares the TaskDurationComplete ID, so an expired timeout ends the
                            // task through OnTaskFinished.
                            brain.Timers.StartTimer(TimerIDs.TaskDurationComplete, navToDestination.OptionalTimeout);
                        }

                        brain.TimeSinces[TimeSince.NavigatingInPlace] = 0f;
                    }

                    /// <summary>
                    /// We need to process navigation each frame so we can accurate push controller directions.
                    /// </summary>
                    private static void Handle(StateMachine.Instance instance, Brain.Messages.Update msg)
                    {
                        var brain = (BrainAIFighter)instance.User;
                        var fighter = (Fighter)brain.ControlledObject;
                        var navToDestination = (TaskNavToDestination)brain.currentTask;

                        bool isFollowing = navToDestination.ShouldFollow;
                        if (brain.navigationPathFollower != null && brain.navigationPathFollower.IsFollowing)
                        {
                            float moveSpeed = fighter.BipedController.ConfigBiped2d.MoveSpeed;
                            float moveAcceleration = fighter.BipedController.ConfigBiped2d.MoveAcceleration;
                            // Distance needed to stop from full speed, v squared over 2a. For
                            // example, speed 6 and acceleration 12 give 36 / 24 = 1.5.
                            float maxVelocityStopDistance = (moveSpeed * moveSpeed) / (2 * moveAcceleration);
                            brain.navigationPathFollower.UpdateMovement(fighter.Root.TopDownPosition.WorldSpaceVector, maxVelocityStopDistance, navToDestination.DestinationTolerance);
                        }

                        // Following tasks never finish on arrival. They only stop moving and keep
                        // tracking a destination that may move.
                        if (IsAtDestination(instance))
                        {
                            if (isFollowing)
                            {
                                fighter.WantsTo.MoveThrottle = 0;
                            }
                            else
                            {
                                OnTaskFinished(instance);
                                return;
                            }
                        }
                        else
                        {
                            fighter.WantsTo.MoveThrottle = navToDestination.MoveThrottle;
                        }

                        var destinationXY = navToDestination.GetDestination(brain.navigationPathFollower);
                        Vector2 vecTowardsDestination = (destinationXY - fighter.Root.TopDownPosition).GameSpaceXY.normalized;
                        fighter.WantsTo.MoveDirection = vecTowardsDestination;
                        fighter.WantsTo.FaceDirection = vecTowardsDestination;

                        // Give a chance for someone to interrupt/reevaluate the state first.
                        instance.StateNextHandler(ref msg);

                        // Workaround for potential navigation issue where character can get stuck.
                        if ((fighter.transform.position) != brain.prevNavigationPosition)
                        {
                            brain.TimeSinces[TimeSince.NavigatingInPlace] = 0f;
                        }

                        const float MaxTimeInPlace = 1f;
                        // After more than 1 s without moving, all goals and targets are dropped
                        // and the machine re-evaluates.
                        if (brain.TimeSinces[TimeSince.NavigatingInPlace] > MaxTimeInPlace)
                        {
                            // We have been in the same spot for a while, but are using navigation (which means
                            // we're not in a proper engage state and might have timed this) - 
                            // reset our goals and reevaluate.
                            brain.ClearAllGoals();
                            instance.ChangeState<Reevaluate>();
                        }

                        // Stored last so the next update compares against this update's position.
                        brain.prevNavigationPosition = fighter.transform.position;
                    }

                    private static void Handle(StateMachine.Instance instance, CommonMessages.TimerCompleted msg)
                    {
                        if (msg.TimerId == TimerIDs.TaskDurationComplete)
                        {
                            OnTaskFinished(instance);
                        }
                        else
                        {
                            instance.StateNextHandler(ref msg);
                        }
                    }

                    /// <summary>
                    /// Stops movement, the timeout and any path following, so nothing carries into
                    /// the next task.
                    /// </summary>
                    private static void Exit(StateMachine.Instance instance)
                    {
                        var brain = (BrainAIFighter)instance.User;
                        var fighter = (Fighter)brain.ControlledObject;
                        fighter.WantsTo.MoveThrottle = 0;
                        brain.Timers.StopTimer(TimerIDs.TaskDurationComplete);
                        if (brain.navigationPathFollower != null && brain.navigationPathFollower.IsFollowing)
                        {
                            brain.navigationPathFollower.StopFollowing();
                        }
                    }
                }

                /// <summary>
                /// Does nothing for Duration seconds, then finishes the task.
                /// </summary>
                protected class Waiting : StateMachine.State
                {
                    private static void Enter(StateMachine.Instance instance)
                    {
                        var brain = (BrainAIFighter)instance.User;
                        var wait = (TaskWait)brain.currentTask;
                        brain.Timers.StartTimer(TimerIDs.TaskDurationComplete, wait.Duration);
                    }

                    private static void Exit(StateMachine.Instance instance)
                    {
                        var brain = (BrainAIFighter)instance.User;
                        brain.Timers.StopTimer(TimerIDs.TaskDurationComplete);
                    }

                    private static void Handle(StateMachine.Instance instance, CommonMessages.TimerCompleted msg)
                    {
                        if (msg.TimerId == TimerIDs.TaskDurationComplete)
                        {
                            OnTaskFinished(instance);
                        }
                        else
                        {
                            instance.StateNextHandler(ref msg);
                        }
                    }
                }

                /// <summary>
                /// Starts the custom task on the fighter. It finishes when SendMsg sees one of the
                /// task's completion message types and raises TaskCustomCompleted.
                /// </summary>
                protected class CustomTask : StateMachine.State
                {
                    private static void Enter(StateMachine.Instance instance)
                    {
                        var brain = (BrainAIFighter)instance.User;
                        var customTask = (TaskCustom)brain.currentTask;
                        customTask.StartTask(brain.ControlledObject);
                    }

                    private static void Handle(StateMachine.Instance instance, BrainAIFighter.Notify.TaskCustomCompleted msg)
                    {
                        OnTaskFinished(instance);
                    }
                }
            }
        }

        protected class Destroy : Brain.BrainStateMachine.Destroy
        {
        }
    }

    protected static class TimeSince
    {
        /// <summary>
        /// Key into brain.TimeSinces for the stuck-navigation timer.
        /// </summary>
        public const string NavigatingInPlace = "NavigatingInPlace";
    }

    protected static class TimerIDs
    {
        /// <summary>
        /// Shared by LookAround, Navigating and Waiting to mark the end of a task.
        /// </summary>
        public const string TaskDurationComplete = "TaskDurationComplete";
        /// <summary>
        /// Fires each time LookAround should pick a new facing.
        /// </summary>
        public const string TaskLookAroundFacingComplete = "TaskLookAroundFacingComplete";
    }

    public static partial class Notify
    {
        /// <summary>
        /// Sent by OnTaskFinished with the goal that was just popped.
        /// </summary>
        public struct GoalCompleted
        {
            public Goal Goal { get; set; }
        }
    }

    public static partial class Messages
    {
        public struct ChooseAttack
        {
            /// <summary>
            /// Filled by Normal's ChooseAttack handler. WasDecisionMade is left unset when no
            /// attack is ready.
            /// </summary>
            public DecisionChooseAttack.Results DecisionResults;
        }

        public struct ChooseChaseDistance
        {
            /// <summary>
            /// Always marked decided by Normal's handler.
            /// </summary>
            public DecisionChooseChaseDistance.Results DecisionResults;
        }

        public struct ChooseFleeDestination
        {
            /// <summary>
            /// FleeFromTarget must be set by the sender, because the handler reads its position.
            /// </summary>
            public DecisionChooseFleeDestination.Results DecisionResults;
        }

        public struct ChooseWanderDestination
        {
            /// <summary>
            /// Receives either a resumed, a newly generated, or the zone-centre destination.
            /// </summary>
            public DecisionChooseWanderDestination.Results DecisionResults;
        }

        public struct SetEngaged
        {
            /// <summary>
            /// True starts goal processing; false clears goals and waits.
            /// </summary>
            public bool Engaged;
        }
    }
}
