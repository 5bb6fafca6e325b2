/*
 * Moves a LumberTitan foot by lerping a separate root object, created at start-up, toward a
 * tracked node, and reports each landing to its listeners. At LateInitialize the foot spawns that
 * root and re-parents itself under it, so TakeStepIfNeeded moves the foot by moving the root.
 * Every update, collision is turned off while the foot is raised above a height of 16 and turned
 * back on near the ground. A coroutine runs the saw attack as a one-second flash, then spawns a
 * saw on the FX1 node and spins the FX0 pivot. The state machine plays the step clips for an
 * active or a dead foot.
 */
using UnityEngine;
using MelbeTiaGames.Tools;
using MelbeTiaGames.StateMachine;

/// <summary>
/// Foot module on LumberTitan. Steps after a tracked node and can spawn and swing a saw.
/// </summary>
public partial class LumberTitanFoot : Doodad
{
    [Header("LumberTitan Foot")]
    [SerializeField, Tooltip(""), NotNull]
    LumberTitanFootRoot footRootPrefab = null;
    [SerializeField, Tooltip("")]
    FX footSawPrefab = null;
    [SerializeField, Tooltip("")]
    SoundEffect footstepSFX = null;
    [SerializeField, Tooltip("")]
    SoundEffect shortSawSpawnSFX = null;
    [SerializeField, Tooltip("")]
    SoundEffect shortSawSwipeSFX = null;

    /// <summary>
    /// Caches the last collision state so SetCollisionEnabled is called only when the height
    /// crosses 16; it starts false, so the first update at height 16 or lower turns collision on.
    /// </summary>
    bool isCollisionOn;
    LumberTitanFootRoot footRoot;
    NodeAnimator nodeAnimator;
    FX spawnedSaw;

    /// <summary>
    /// Node to track (and step to) when possible.
    /// </summary>
    public Node NodeToTrack
    {
        get; set;
    }

    /// <summary>
    /// Offset added to NodeToTrack position, when tracking it.
    /// </summary>
    public UnityEngine.Vector2 TrackOffset
    {
        get; set;
    }

    // Node posing as the saw's parent, ensuring it will rotate as we want.
    Node SawRotationPivotNode
    {
        get
        {
            return this.Root.FindNodeByID(NodeID.FX0);
        }
    }

    /// <summary>
    /// Steps to the saved node position if it's past a given distance.
    /// </summary>
    public bool TakeStepIfNeeded()
    {
        // NodeToTrack must be assigned before calling. Squared distances are compared to avoid a
        // square root: an offset of (0.6, 0.9) gives 0.36 + 0.81 = 1.17, which is over 1, so the
        // foot steps; an offset of (0.5, 0.5) gives 0.5, so it does not.
        if (((NodeToTrack.TopDownPosition - this.Root.TopDownPosition).GameSpaceXY).sqrMagnitude
            > MathfUtilities.Sqr(1f))
        {
            // MoveToPosition returns false while the root is still lerping, so a step already in
            // flight is not restarted and this call returns false.
            if (this.footRoot.MoveToPosition(this.NodeToTrack, 1f))
            {
                this.nodeAnimator.PlayAnim(0, 0f);
                // The step message drives the state machine's step clip, StepWhenActive while
                // active and StepWhenDead once dead.
                this.SendMsg(new Messages.PlayStepAnimation());

                if (this.footstepSFX != null)
                {
                    SoundManager.Instance.PlaySoundOn(this.footstepSFX, this, NodeID.Root);
                }

                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Perform full saw swing cycle: hit flash, spawn saw, swing. Cannot be aborted.
    /// </summary>
    public void PerformSawSwing(float startDelay, float postSpawnDelay, float initialHeading)
    {
        // Any running swing is cancelled and its saw destroyed first, so only one swing and one
        // saw exist at a time.
        this.StopSawSwing();
        this.sawbladeCoroutine = StartCoroutine(SawSwingCoroutine(startDelay, postSpawnDelay, initialHeading));
    }

    void StopSawSwing()
    {
        if (this.sawbladeCoroutine != null)
        {
            StopCoroutine(this.sawbladeCoroutine);
            this.sawbladeCoroutine = null;
        }
        // Checked with Unity's object truth test, so a saw that was already destroyed is skipped
        // and the reference is still cleared.
        if (this.spawnedSaw)
        {
            Destroy(this.spawnedSaw.gameObject);
            this.spawnedSaw = null;
        }
    }

    Coroutine sawbladeCoroutine;

    System.Collections.IEnumerator SawSwingCoroutine(float startDelay, float postSpawnDelay, float initialHeading)
    {
        yield return new UnityEngine.WaitForSeconds(startDelay);

        var hitFlash = this.GetComponentInChildren<HitFlash>();
        // For one second of frame time the flash is started again whenever it has ended, then
        // stopped explicitly once the second is up.
        for (float elapsedFlashDuration = 0; elapsedFlashDuration < 1f; elapsedFlashDuration += UnityEngine.Time.deltaTime)
        {
            if (!hitFlash.IsFlashing)
            {
                hitFlash.Flash(-1f);
            }
            yield return null;
        }
        hitFlash.StopFlashing();

        var fx1Node = this.Root.FindNodeByID(NodeID.FX1);
        // The saw spawns at the FX1 node facing -90 and is attached to it, while the FX0 pivot's
        // local heading is set to initialHeading.
        this.spawnedSaw = WorldObject.Spawn2D<FX>(footSawPrefab, fx1Node.TopDownPosition, -90f);
        this.spawnedSaw.AttachTo(fx1Node, true, true);
        this.SawRotationPivotNode.LocalFaceHeading = initialHeading;

        if (this.shortSawSpawnSFX != null)
        {
            SoundManager.Instance.PlaySoundOn(this.shortSawSpawnSFX, this, NodeID.Root);
        }

        yield return new UnityEngine.WaitForSeconds(postSpawnDelay);

        if (this.shortSawSwipeSFX != null)
        {
            SoundManager.Instance.PlaySoundOn(this.shortSawSwipeSFX, this, NodeID.Root);
        }

        const float elapsedTime = 0.5f;
        const float swipeDegrees = -540;

        for (float timeElapsed = 0f; timeElapsed < elapsedTime; timeElapsed += UnityEngine.Time.deltaTime)
        {
            // The swipe is spread by frame time: -540 degrees times deltaTime divided by 0.5. At
            // 60 fps that is -540 / 30 = -18 degrees per frame, so about 30 frames add up to
            // roughly -540; the total is approximate because the last frame can run past 0.5
            // seconds.
            var deltaPerUpdate = swipeDegrees / (elapsedTime / UnityEngine.Time.deltaTime);
            this.SawRotationPivotNode.LocalFaceHeading += deltaPerUpdate;
            yield return null;
        }

        // The saw is destroyed and both references are cleared when the swing ends.
        this.StopSawSwing();
    }

    void SpawnRootObject()
    {
        this.footRoot = Instantiate<LumberTitanFootRoot>(this.footRootPrefab);
        // Subscribing here ties landing notifications to this foot's own root controller.
        this.footRoot.BaseController.LerpFinished += OnLerpFinished;
        // The root takes the foot's world position before the foot is re-parented under it, so
        // keeping world positions leaves the foot where it was, now moved by the root.
        this.footRoot.transform.position = this.transform.position;
        this.footRoot.transform.SetParent(this.transform.parent, true);
        this.transform.SetParent(this.footRoot.transform, true);
    }

    void OnLerpFinished(object sender, BaseController2D.LerpFinishedEventArgs e)
    {
        // We only care about this foot.
        if (sender == this.footRoot.BaseController)
        {
            // Fires once for each finished lerp of this foot's root, so each completed step
            // produces one FootLanded.
            this.NotificationListeners.SendMessageToAll(new Notify.FootLanded() { Foot = this });
        }
    }

    /// <summary>
    /// Auto-run before first frame, after Initialize, before Initialize of rest of the stack
    /// </summary>
    protected override void LateInitialize()
    {
        base.LateInitialize();

        // The NodeAnimator and root are created after base.LateInitialize; TakeStepIfNeeded needs
        // both, so calling it before this point would dereference null.
        this.nodeAnimator = ComponentExtensions.GetExpectedComponent<NodeAnimator>(this);

        this.SpawnRootObject();
    }

    protected override void BaseUpdate(float deltaTime)
    {
        base.BaseUpdate(deltaTime);
        this.UpdateCollisionForCurrentHeight();
    }

    void UpdateCollisionForCurrentHeight()
    {
        // Always turn off collision when moving leg, to avoid pushing player around when we move.
        if (this.Root.TopDownPosition.GameHeight > 16f)
        {
            if (this.isCollisionOn)
            {
                this.SetCollisionEnabled(false);
                this.isCollisionOn = false;
            }
        }
        else
        {
            if (!this.isCollisionOn)
            {
                this.SetCollisionEnabled(true);
                this.isCollisionOn = true;
            }
        }
    }

    /// <summary>
    /// IDs for the foot's step clips; StepWhenDead is the longer clip, which Dead.Enter relies on
    /// when rescaling the playback position.
    /// </summary>
    enum FootAnimID
    {
        StepWhenActive,
        StepWhenDead,
    }

    protected class LumberTitanFootStateMachine : Doodad.DoodadStateMachine
    {
        protected class Active : DoodadStateMachine.Active
        {
            protected class Idle : DoodadStateMachine.Active.Idle
            {
                protected class IdleWithNoSpice : DoodadStateMachine.Active.Idle.IdleWithNoSpice
                {
                    static void Handle(StateMachine.Instance instance, LumberTitanFoot.Messages.PlayStepAnimation msg)
                    {
                        LumberTitanFoot footModule = (LumberTitanFoot)instance.User;
                        footModule.PlayAnim(FootAnimID.StepWhenActive);
                    }

                    static void Handle(StateMachine.Instance instance, CommonMessages.AnimationCompleted msg)
                    {
                        LumberTitanFoot footModule = (LumberTitanFoot)instance.User;
                        // When the step clip completes, the foot falls back to its idle loop.
                        footModule.PlayAnim(FX.AnimID.IdleLoop);
                    }
                }
            }
        }
        protected class Dead : DoodadStateMachine.Dead
        {
            static void Enter(StateMachine.Instance instance)
            {
                LumberTitanFoot footModule = (LumberTitanFoot)instance.User;

                const float normalAnimDuration = 1f;
                const float stepAnimDuration = 1.27f;

                // Continue a step in progress with the dead step animation
                if (footModule.nodeAnimator.IsPlaying)
                {
                    var normalizedPlaybackAtDeath = footModule.nodeAnimator.CurrentAnimPlaybackPercent;
                    // The NodeAnimator's progress is rescaled by the ratio of the clip lengths, 1
                    // to 1.27, so the dead step picks up at the matching point; for example, 0.5
                    // becomes 0.5 / 1.27 ≈ 0.39.
                    var equivalentStepAnimPercent = normalizedPlaybackAtDeath * normalAnimDuration / stepAnimDuration;
                    footModule.PlayAnim(FootAnimID.StepWhenDead, equivalentStepAnimPercent);
                }
            }

            static void Handle(StateMachine.Instance instance, LumberTitanFoot.Messages.PlayStepAnimation msg)
            {
                LumberTitanFoot footModule = (LumberTitanFoot)instance.User;
                footModule.PlayAnim(FootAnimID.StepWhenDead);
            }

            static void Handle(StateMachine.Instance instance, CommonMessages.AnimationCompleted msg)
            {
                LumberTitanFoot footModule = (LumberTitanFoot)instance.User;
                // Once a dead step finishes, the foot holds the dead loop clip.
                footModule.PlayAnim(FX.AnimID.DeadLoop);
            }
        }
    }

    public static class Notify
    {
        public struct FootLanded
        {
            /// <summary>
            /// The foot whose root lerp just finished, sent to all notification listeners from
            /// OnLerpFinished.
            /// </summary>
            public LumberTitanFoot Foot { get; set; }
        }
    }

    /// <summary>
    /// A non-generic, serializable subclass of EnumKeyedList for LumberTitanFoot.
    /// </summary>
    [System.Serializable]
    public class EnumKeyedListLumberTitanFoot : EnumKeyedList<LumberTitanFoot>
    {
    }
}
