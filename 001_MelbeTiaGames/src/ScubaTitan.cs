/*
 * Drives a boss that can sink and unsink, fire spinning lasers, fire bouncing blob projectiles and
 * summon jetpack gremlins. Attack states from the fighter machine call the Perform methods, and
 * each one starts a coroutine. Its handle field doubles as a busy flag, so only one of each kind
 * runs at a time. Sinking makes non-blob damage be denied and moves the blob destination node.
 * Spawned gremlins are tracked in a list whose order picks their home zones. Dying stops every
 * coroutine and kills the tracked gremlins.
 */
using CommonMessages;
using DG.Tweening;
using Rewired;
using MelbeTiaGames.StateMachine;
using MelbeTiaGames.Tools;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System;
using UnityEngine;

public partial class ScubaTitan : Boss
{
    /// <summary>
    /// Vertical offset added to the blob destination node's local position: -28 on sinking and +28
    /// on unsinking.
    /// </summary>
    private const float SunkenDifferenceY = -28;

    [Header("ScubaTitan")]

    /// <summary>
    /// Reference to the prefab for the ScubaTitan's laser helper object.
    /// </summary>
    [SerializeField]
    [Tooltip("Reference to the prefab for the ScubaTitan's laser helper object.")]
    [NotNull]
    private ScubaTitanLaserHelper laserHelperPrefab;

    /// <summary>
    /// Reference to the prefab for the ScubaTitan's pink blob projectile.
    /// </summary>
    [SerializeField]
    [Tooltip("Reference to the prefab for the ScubaTitan's pink blob projectile.")]
    [NotNull]
    private Projectile pinkBlobPrefab;

    /// <summary>
    /// Reference to the prefab for the ScubaTitan's enemies.
    /// </summary>
    [SerializeField]
    [Tooltip("Reference to the prefab for the ScubaTitan's enemies.")]
    [NotNull]
    private JetpackGremlin enemyPrefab;

    /// <summary>
    /// A non-null handle means that attack is still running; the Perform methods refuse to start
    /// another, and each coroutine clears its own handle when done.
    /// </summary>
    private Coroutine pinkBlobCoroutine;
    private Coroutine laserCoroutine;
    private Coroutine spawnEnemiesCoroutine;

    private ScubaTitanLaserHelper laserHelper;
    private ScubaTitanBossEncounter cachedScubaTitanBossEncounter;

    /// <summary>
    /// Position in this list, not the spawn node used, picks each gremlin's home zone in the
    /// BrainCreated handler.
    /// </summary>
    private List<JetpackGremlin> activeEnemies;

    /// <summary>
    /// Each flag flips after every spin of its laser attack, so spin directions alternate;
    /// LateInitialize starts the 2x flag at true, so the first pinch spin is -180.
    /// </summary>
    private bool wasPrev4xLaserCW = false;
    private bool wasPrev2xLaserCW = false;

    public ScubaTitanBossEncounter ScubaTitanBossEncounter
    {
        get
        {
            // Null when the encounter is some other type; code that reads encounter nodes depends
            // on it being this type.
            return this.BossEncounter as ScubaTitanBossEncounter;
        }
    }

    public bool IsSunken
    {
        get;
        private set;
    }

    public float SpawnEnemyAttackDuration
    {
        get
        {
            // 2 enemies times 4 seconds gives 8 seconds.
            return ((float)NumEnemiesThatShouldBePresent) * EnemySpawnDelayPerEnemy;
        }
    }

    protected override System.Enum IdleAnimID
    {
        get
        {
            // While sunk, idle plays the sunken loop instead of the base idle.
            if (this.IsSunken)
            {
                return AnimID.SinkIdle;
            }
            else
            {
                return base.IdleAnimID;
            }
        }
    }

    // Remember!
    // The AI Controller still reads the number of active minions from its own reference.
    // This is just for spawning more, since we don't always just want to spawn as many as are active.
    private int NumEnemiesToSpawn
    {
        get
        {
            int numActive = activeEnemies.Count;
            // The Min caps each spawn at one enemy: 0 active gives min(2, 1) = 1, 1 active gives 1
            // and 2 active gives 0. A zero or negative count makes the spawn loop do nothing.
            return Mathf.Min(NumEnemiesThatShouldBePresent - numActive, 1);
        }
    }

    private int NumEnemiesThatShouldBePresent
    {
        get
        {
            return 2;
        }
    }

    private float EnemySpawnDelayPerEnemy
    {
        get
        {
            return 4.0f;
        }
    }

    private float Laser4xShootDuration
    {
        get
        {
            return 6.0f;
        }
    }

    private float Laser2xShootDuration
    {
        get
        {
            return 10.0f;
        }
    }


    private enum AnimID
    {
        Sink,
        SinkIdle,
        UnSink,
        PreIntroLoop,
        Intro
    }

    private enum AttackAnimIDLaser4x
    {
        WarmUp,
        Loop,
        Stop
    }

    private enum AttackAnimIDPinkBlobs
    {
        WarmUp,
        Loop,
        Stop
    }

    protected static class TimerIDs
    {
        public const string MoveFootAOE = "MoveFootAOE";
        public const string PlayerInPincerArea = "PlayerInPincerArea";
    }

    protected override void CharacterBaseUpdate()
    {
        base.CharacterBaseUpdate();
    }

    protected override void LateInitialize()
    {
        base.LateInitialize();

        activeEnemies = new List<JetpackGremlin>();

        // Create the laser helper.
        Node rootNode = this.Root;
        // The laser helper is spawned at the root and attached to it, so it follows the boss.
        this.laserHelper = WorldObject.Spawn2D<ScubaTitanLaserHelper>(this.laserHelperPrefab, rootNode.TopDownPosition);
        this.laserHelper.AttachTo(rootNode);

        // Start Listening to laser helper's messages.
        this.laserHelper.NotificationListeners.AddListener(this);

        this.wasPrev2xLaserCW = true;

        // Only the first SpriteRenderer found among the children is added to the glow list.
        RenderersToGlow.Add(GetComponentInChildren<SpriteRenderer>());
    }

    protected override void PerformPartialAttack(Attack attack, System.Enum attackType)
    {
        // Only Special1 does something here, starting a gremlin spawn; other attack types are
        // ignored.
        if (attackType.Equals(Fighter.AttackType.Special1))
        {
            SpawnEnemies();
        }
    }

    protected override float GetCurrentAttackDuration()
    {
        // The laser attacks report their own fixed lengths: Melee1 6 s and Melee2 10 s; other
        // types use the base duration.
        if (this.CurrentAttackType.Equals(Fighter.AttackType.Melee1))
        {
            return this.Laser4xShootDuration;
        }
        else if (this.CurrentAttackType.Equals(Fighter.AttackType.Melee2))
        {
            return this.Laser2xShootDuration;
        }
        return base.GetCurrentAttackDuration();
    }

    private void PerformPinkBlobBarrage(float duration)
    {
        if (this.pinkBlobCoroutine != null)
        {
            return;
        }

        // 0.25 s in both cases, so being enraged does not change the fire rate.
        float delayBetweenShots = this.IsEnraged ? .25f : 0.25f;
        // Truncating division: a 3 s attack gives 12 shots, and a 0.3 s attack gives 1.
        int numToShoot = (int)(duration / delayBetweenShots);
        this.pinkBlobCoroutine = StartCoroutine(PinkBlobBarrage(numToShoot, delayBetweenShots));
    }

    private IEnumerator PinkBlobBarrage(int numToShoot, float delayBetweenShots)
    {
        Node[] nodes = new Node[]{
            Root.FindNodeByID(NodeID.Proj0),
            Root.FindNodeByID(NodeID.Proj1),
            Root.FindNodeByID(NodeID.Proj2),
            Root.FindNodeByID(NodeID.Proj3),
        };

        List<Node> spawnNodes = new List<Node>(nodes);
        Node prevSpawnNode = null;

        for (int i = 0; i < numToShoot; i++)
        {
            // Cycles through the four projectile nodes; at index 0 the list is reshuffled, so each
            // node fires once in every group of four shots.
            int spwnNodeIdx = i % spawnNodes.Count;

            if (spwnNodeIdx == 0)
            {
                spawnNodes.Shuffle();
                if (spawnNodes.First() == prevSpawnNode)
                {
                    spawnNodes.ShiftElementDown(UnityEngine.Random.Range(0, spawnNodes.Count - 1));
                }
            }

            Node spawnNode = spawnNodes[spwnNodeIdx];

            var controllerConfig = this.pinkBlobPrefab.InitialControllerConfig;
            controllerConfig.MoveDirection = spawnNode.LocalFaceDirection;
            var randomZAngle = UnityEngine.Random.Range(-90f, 90f); //+/- 90 degrees in CW direction
            // The node's facing is turned by a random angle between -90 and +90 degrees, giving a
            // spread across a half circle.
            controllerConfig.MoveDirection = controllerConfig.MoveDirection.RotateClockwiseByRadians(randomZAngle * Mathf.Deg2Rad);

            Vector2 moveDirection = controllerConfig.MoveDirection;
            Projectile.Configuration config = new Projectile.Configuration();
            config.DamageOwner = new DamageOwner(this);
            config.ControllerConfig = controllerConfig;
            config.MoveDirection = moveDirection;

            BouncingBlobProjectile spawnedProjectile = Projectile.Spawn(this.pinkBlobPrefab, spawnNode.TopDownPosition, config, null) as BouncingBlobProjectile;
            // The cast assumes the prefab spawns a BouncingBlobProjectile; each blob heads back
            // toward the FX0 node, whose position depends on the sunk state.
            spawnedProjectile.RicochetTarget = this.PinkBlobDestinationNode;

            yield return new UnityEngine.WaitForSeconds(delayBetweenShots);
        }

        // Clearing the handle lets the next barrage start.
        this.pinkBlobCoroutine = null;
    }

    private void PerformLaserAttack4x()
    {
        if (this.laserCoroutine != null)
        {
            return;
        }
        this.laserCoroutine = StartCoroutine(LaserAttack4x(this.Laser4xShootDuration));
    }

    /// <summary>
    /// Timeline: 0.75 s warm-up, start, 0.25 s, a spin lasting duration minus 1.5 s, 0.5 s, then
    /// stop. For 6 s the spin is 4.5 s and the total is exactly 6 s.
    /// </summary>
    private IEnumerator LaserAttack4x(float duration)
    {
        this.laserHelper.ResetLaserFaceHeadings();
        this.laserHelper.WarmUpAllLasers();
        
        yield return new WaitForSeconds(0.75f);

        this.laserHelper.StartAllLasers();

        yield return new WaitForSeconds(0.25f);

        float spinTime = duration - 1f - 0.5f;

        // The sign picks the direction of the half turn, and the flag flips so the next 4x attack
        // spins the other way.
        int rotationDir = this.wasPrev4xLaserCW ? -180 : 180;
        this.laserHelper.RotateLaserHelper(rotationDir, spinTime, Ease.Linear);
        this.wasPrev4xLaserCW = !this.wasPrev4xLaserCW;

        yield return new WaitForSeconds(spinTime);

        yield return new WaitForSeconds(0.5f);

        this.laserHelper.StopAllLasers();

        this.laserHelper.ResetLaserFaceHeadings();

        this.laserCoroutine = null;
    }

    private void PerformLaserAttack2xPinch()
    {
        if (this.laserCoroutine != null)
        {
            return;
        }
        this.laserCoroutine = StartCoroutine(LaserAttack2xPinch(Laser2xShootDuration));
    }

    private IEnumerator LaserAttack2xPinch(float duration)
    {

        this.laserHelper.ResetLaserFaceHeadings();

        this.laserHelper.WarmUpAllLasers();
        // The pinch lasers move toward player 0's root during the same 0.75 s as the warm-up wait.
        this.laserHelper.MovePinchLasersIntoPosition(CurrentTarget.Root, 0.75f);
        
        yield return new WaitForSeconds(0.75f);

        this.laserHelper.StartAllLasers();

        yield return new WaitForSeconds(0.25f);

        // Closes the pinch lasers by 45 degrees over 2 s; the 2.5 s wait covers that plus 0.5 s.
        this.laserHelper.RotatePinchLasersTogether(45f, 2f);

        yield return new WaitForSeconds(2.5f);

        // For a 10 s attack: 10 - 1 - 2 - 0.5 = 6.5 s of spin. With the waits of 0.75, 0.25, 2.5
        // and 0.5 s, the coroutine runs 10.5 s.
        float spinTime = duration - 1f - 2f - 0.5f;


        int rotationDir = this.wasPrev2xLaserCW ? -180 : 180;
        this.laserHelper.RotateLaserHelper(rotationDir, spinTime, Ease.Linear);
        this.wasPrev2xLaserCW = !this.wasPrev2xLaserCW;

        yield return new WaitForSeconds(spinTime);

        yield return new WaitForSeconds(0.5f);

        this.laserHelper.StopAllLasers();

        this.laserHelper.ResetLaserFaceHeadings(1.0f);

        this.laserCoroutine = null;
    }

    private void SpawnEnemies()
    {
        if (this.spawnEnemiesCoroutine != null)
        {
            return;
        }
        // The count is computed when the spawn starts, so at most one gremlin is queued per call.
        this.spawnEnemiesCoroutine = StartCoroutine(SpawnEnemyCoroutine(NumEnemiesToSpawn, EnemySpawnDelayPerEnemy));
    }

    private IEnumerator SpawnEnemyCoroutine(int count, float delay)
    {
        Node[] allSpawnNodes = this.ScubaTitanBossEncounter.EnemySpawnNodes;
        if (count > allSpawnNodes.Length)
        {
            // The count is capped at the number of encounter spawn nodes; enemy i always uses node
            // i.
            count = allSpawnNodes.Length;
        }

        for (int i = 0; i < count; i++)
        {
            Node spawnNode = allSpawnNodes[i];
            JetpackGremlin enemy = WorldObject.Spawn2D<JetpackGremlin>(this.enemyPrefab, spawnNode.TopDownPosition);
            // Listening to each gremlin is what delivers its Dying and BrainCreated notifications
            // to the handlers below.
            enemy.NotificationListeners.AddListener(this);
            enemy.transform.SetParent(this.transform.parent, true); // we don't want them to despawn with the boss


            // An enemy is appended after any already active, so with one survivor a new gremlin at
            // node 0 gets list index 1, and therefore home zone 1.
            activeEnemies.Add(enemy);

            yield return new WaitForSeconds(delay);
        }

        this.spawnEnemiesCoroutine = null;
    }

    /// <summary>
    /// Moves the node by a relative amount, so it must run once per change of IsSunken. Sinking
    /// sets the flag first and shifts by -28; UnSinking clears it first and shifts by +28.
    /// </summary>
    private void UpdatePinkBlobDestinationNodeForCurrentSunkenStatus()
    {
        Node node = this.PinkBlobDestinationNode;
        TopDown2DVector localPosition = new TopDown2DVector(node.transform.localPosition);
        //Only focusing on y because we assume the node has zero offset on x.
        var sunkenOffset = this.IsSunken ? SunkenDifferenceY : -SunkenDifferenceY;
        TopDown2DVector offsetLocalPosition = localPosition + new TopDown2DVector(new Vector2(0, sunkenOffset));
        node.transform.localPosition = offsetLocalPosition.WorldSpaceVector;
    }

    private WorldObject CurrentTarget
    {
        get
        {
            // Always player index 0's object.
            return Player.FromIndex(0).PlayerObject.GetExpectedComponent<WorldObject>();
        }
    }

    private Node PinkBlobDestinationNode
    {
        get
        {
            return this.FindNodeByID(NodeID.FX0);
        }
    }

    protected class ScubaTitanStateMachine : BossStateMachine
    {
        /// <summary>
        /// Declared on the machine itself, so Sink and UnSink take effect from whatever state is
        /// active.
        /// </summary>
        private static void Handle(Instance instance, Messages.Sink msg)
        {
            ChangeState<Sinking>(instance);
        }

        private static void Handle(Instance instance, Messages.UnSink msg)
        {
            ChangeState<UnSinking>(instance);
        }

        private static void Handle(Instance instance, Messages.TurnAcidOn msg)
        {
            ScubaTitan scubaTitan = (ScubaTitan)instance.User;
            scubaTitan.ScubaTitanBossEncounter.SetAcidEnabled(true, 2f);
            // The completion notification is sent right after the call, without waiting for the 2
            // s passed to SetAcidEnabled.
            scubaTitan.NotificationListeners.SendMessageToAll(new Notify.AcidStatusChangeCompleted());
        }

        private static void Handle(Instance instance, Messages.TurnAcidOff msg)
        {
            ScubaTitan scubaTitan = (ScubaTitan)instance.User;
            scubaTitan.ScubaTitanBossEncounter.SetAcidEnabled(false, 2f);
            scubaTitan.NotificationListeners.SendMessageToAll(new Notify.AcidStatusChangeCompleted());
        }

        private static new void Handle(Instance instance, Health.Notify.ReceivingDamage msg)
        {
            // The base handling runs first; this handler then adjusts the message afterwards.
            StateNextHandler(instance, ref msg);

            ScubaTitan scubaTitan = (ScubaTitan)instance.User;

            // Damage whose info name contains "Blob" always goes through, even while sunk.
            if (msg.IncomingDamage.Info.name.Contains("Blob"))
            {
                return;
            }

            if (scubaTitan.IsSunken)
            {
                // Any other damage while sunk is zeroed and denied.
                msg.IncomingDamage.Info.Amount = 0f;
                msg.IncomingDamage.IsDenied = true;
            }
        }

        private static new void Handle(Instance instance, Character.Notify.Dying msg)
        {
            StateNextHandler(instance, ref msg);

            var jetpackGremlin = msg.Character as JetpackGremlin;
            if (jetpackGremlin != null)
            {
                ScubaTitan titan = (ScubaTitan)instance.User;
                // Only gremlins this boss spawned are removed; other dying characters are ignored.
                if (titan.activeEnemies.Contains(jetpackGremlin))
                {
                    titan.activeEnemies.Remove(jetpackGremlin);
                }
            }
        }

        private static new void Handle(Instance instance, Character.Notify.BrainCreated msg)
        {
            StateNextHandler(instance, ref msg);

            var jetpackGremlin = msg.Character as JetpackGremlin;
            if (jetpackGremlin != null)
            {
                ScubaTitan titan = (ScubaTitan)instance.User;
                // A gremlin not in the list gets no home zone; a listed one gets the zone at its
                // list index.
                int spawnIndex = titan.activeEnemies.IndexOf(jetpackGremlin);
                if (spawnIndex >= 0) 
                {
                    var brain = jetpackGremlin.Brain as BrainAIJetpackGremlin;
                    brain.SetHomeZone(titan.ScubaTitanBossEncounter.EnemyHomeZones[spawnIndex]);
                }
            }
        }

        protected class BossIntro : BossStateMachine.BossIntro
        {
            private static void Enter(Instance instance)
            {
                ScubaTitan scubaTitan = (ScubaTitan)instance.User;
                scubaTitan.PlayAnim(AnimID.PreIntroLoop);
                // Lasers start sunk during the pre-intro loop and are raised only when the intro
                // animation completes.
                scubaTitan.laserHelper.SinkAllLasers(true);
            }

            private static void Exit(Instance instance)
            {
                ScubaTitan scubaTitan = (ScubaTitan)instance.User;
                scubaTitan.PlayAnim(AnimID.PreIntroLoop);
            }

            // Message Reactions
            private static void Handle(Instance instance, Boss.Messages.StartIntro msg)
            {
                ScubaTitan scubaTitan = (ScubaTitan)instance.User;
                scubaTitan.PlayAnim(AnimID.Intro);
            }

            private static void Handle(Instance instance, AnimationCompleted msg)
            {
                ScubaTitan scubaTitan = (ScubaTitan)instance.User;
                scubaTitan.laserHelper.UnSinkAllLasers();
                // Leaving the intro goes straight to the fighter's Idle.
                ChangeState<Fighter.FighterStateMachine.Idle>(instance);
            }
        }

        protected class Attacking : Fighter.FighterStateMachine.Attacking
        {
            protected class ThreePartDash : Fighter.FighterStateMachine.Attacking.ThreePartDash
            {
                protected class WarmUp : Fighter.FighterStateMachine.Attacking.ThreePartDash.WarmUp
                {
                    private static void Enter(Instance instance)
                    {
                        ScubaTitan scubaTitan = (ScubaTitan)instance.User;

                        // Laser attacks start at warm-up. The coroutine then runs on its own
                        // clock, not tied to how long this state lasts.
                        if (scubaTitan.CurrentAttackType.Equals(Fighter.AttackType.Melee1))
                        {
                            scubaTitan.PerformLaserAttack4x();
                        }

                        if (scubaTitan.CurrentAttackType.Equals(Fighter.AttackType.Melee2))
                        {
                            scubaTitan.PerformLaserAttack2xPinch();
                        }
                    }
                }

                // Hook into a stateMachine that inherits from the boss state machine thats handling boss attack messages to ensure this machine works well with the boss encounter attack staggering
                protected class Execute : Fighter.FighterStateMachine.Attacking.ThreePartDash.Execute
                {
                    private static void Enter(Instance instance)
                    {
                        ScubaTitan scubaTitan = (ScubaTitan)instance.User;

                        if (scubaTitan.CurrentAttackType.Equals(Fighter.AttackType.Ranged1))
                        {
                            // The barrage is sized from the current attack's AttackDuration, which
                            // gives the shot count in PerformPinkBlobBarrage.
                            scubaTitan.PerformPinkBlobBarrage(scubaTitan.CurrentAttack.AttackDuration);
                        }
                    }
                }
            }
        }

        protected class Sinking : State
        {
            private static void Enter(Instance instance)
            {
                ScubaTitan scubaTitan = (ScubaTitan)instance.User;
                scubaTitan.PlayAnim(AnimID.Sink);
                // Set on entry, so damage is denied from the start of the sink animation.
                scubaTitan.IsSunken = true;
                scubaTitan.UpdatePinkBlobDestinationNodeForCurrentSunkenStatus();

                scubaTitan.laserHelper.SinkAllLasers();
            }

            // Message Reactions
            private static void Handle(Instance instance, AnimationCompleted msg)
            {
                ScubaTitan scubaTitan = (ScubaTitan)instance.User;
                scubaTitan.NotificationListeners.SendMessageToAll(new Notify.SinkActionCompleted());
                // Listeners are notified before the machine picks its next state through
                // AutoChangeState.
                ChangeState<Fighter.FighterStateMachine.AutoChangeState>(instance);
            }
        }

        protected class UnSinking : State
        {
            private static void Enter(Instance instance)
            {
                ScubaTitan scubaTitan = (ScubaTitan)instance.User;
                scubaTitan.PlayAnim(AnimID.UnSink);
            }

            private static void Exit(Instance instance)
            {
                ScubaTitan scubaTitan = (ScubaTitan)instance.User;
                // Cleared only on exit, so the boss stays protected for the whole unsink
                // animation.
                scubaTitan.IsSunken = false;
                scubaTitan.UpdatePinkBlobDestinationNodeForCurrentSunkenStatus();
                scubaTitan.laserHelper.UnSinkAllLasers();
            }

            // Message Reactions
            private static void Handle(Instance instance, AnimationCompleted msg)
            {
                ScubaTitan scubaTitan = (ScubaTitan)instance.User;
                scubaTitan.NotificationListeners.SendMessageToAll(new Notify.SinkActionCompleted());
                ChangeState<Fighter.FighterStateMachine.AutoChangeState>(instance);
            }
        }

        protected class Dying : BossStateMachine.Dying
        {
            /// <summary>
            /// Stops each running coroutine and clears its handle, so no laser, barrage or spawn
            /// step runs after death.
            /// </summary>
            private static void Enter(Instance instance)
            {
                ScubaTitan titan = (ScubaTitan)instance.User;

                // Stop all the coroutines
                if (titan.pinkBlobCoroutine != null)
                {
                    titan.StopCoroutine(titan.pinkBlobCoroutine);
                    titan.pinkBlobCoroutine = null;
                }

                if (titan.laserCoroutine != null)
                {
                    titan.StopCoroutine(titan.laserCoroutine);
                    titan.laserCoroutine = null;
                }

                if (titan.spawnEnemiesCoroutine != null)
                {
                    titan.StopCoroutine(titan.spawnEnemiesCoroutine);
                    titan.spawnEnemiesCoroutine = null;
                }

                // Kill all the enemies we've created
                List<JetpackGremlin> enemyListCopy = new List<JetpackGremlin>(titan.activeEnemies);
                foreach (JetpackGremlin enemy in enemyListCopy)
                {
                    if (enemy.gameObject != null)
                    {
                        enemy.SendMsg(new Character.Messages.Die());
                    }
                }
                // Emptied afterwards, so no dead gremlin stays tracked.
                titan.activeEnemies.Clear();
            }
        }
    }
}
