/*
 * Fades the boss arena's acid tilemaps in or out and switches their colliders on or off after a
 * delay, so the acid's look and its collision change at different moments. SetAcidEnabled starts
 * the colour tweens and a named timer. The nested state machine catches that timer's completion
 * and applies the stored status to the colliders. LateInitialize turns the acid off at once, and
 * the Complete state fades it off over one second.
 */
using DG.Tweening;
using MelbeTiaGames;
using MelbeTiaGames.StateMachine;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Tilemaps;

public class ScubaTitanBossEncounter : BossEncounter
{
    [Header("ScubaTitan Boss Encounter")]
    [NotNull]
    [SerializeField]
    [Tooltip("")]
    private Node[] enemySpawnNodes;

    [NotNull]
    [SerializeField]
    [Tooltip("")]
    private HomeZone[] enemyHomeZones;

    [NotNull]
    [SerializeField]
    [Tooltip("")]
    private Tilemap[] acidTilemaps;

    [NotNull]
    [SerializeField]
    [Tooltip("")]
    private TilemapCollider2D[] acidTilemapColliders;

    /// <summary>
    /// The last state requested from SetAcidEnabled. The collider switch reads it when the delay
    /// timer fires, so the colliders follow the newest request.
    /// </summary>
    private bool cachedAcidCollisionStatus;
    private List<Tween> acidTransitionTweens;

    /// <summary>
    /// Gets the spawn points for the basic enemies.
    /// </summary>
    /// <value>The enemy spawn points.</value>
    public Node[] EnemySpawnNodes
    {
        get
        {
            return this.enemySpawnNodes;
        }
    }

    public HomeZone[] EnemyHomeZones
    {
        get
        {
            return this.enemyHomeZones;
        }
    }

    public void SetAcidEnabled(bool wantsToEnable, float duration)
    {
        // dont bother if it's already like that
        if (this.cachedAcidCollisionStatus == wantsToEnable)
        {
            return;
        }

        // Cancels an earlier delay, so the colliders switch only after the full delay of this
        // call.
        if (Timers.IsTimerActive(TimerIDs.AcidSurfaceDelayComplete))
        {
            Timers.StopTimer(TimerIDs.AcidSurfaceDelayComplete);
        }

        // Stop any existing tweens
        foreach (Tween tween in acidTransitionTweens.ToArray())
        {
            // Killing fires the OnKill callback, which removes the tween from this list, so a
            // copy of the list is enumerated instead.
            tween?.Kill(false);
        }

        acidTransitionTweens.Clear();

        // start the new weens
        foreach (Tilemap tilemap in acidTilemaps)
        {
            Color endColor = wantsToEnable ? Color.white : Color.clear;
            // Each iteration's tilemap is captured by its own lambdas, so every tween moves its
            // own tilemap's colour from where it is now to white or fully clear.
            var tween = DOTween.To(() => tilemap.color, c => tilemap.color = c, endColor, duration);
            acidTransitionTweens.Add(tween);

            tween.SetEase(Ease.Linear);
            tween.OnKill(() =>
            {
                acidTransitionTweens.Remove(tween);
            });
        }

        // disable or make acid solid/hurty

        this.cachedAcidCollisionStatus = wantsToEnable;
        // Turning acid on waits 75% of the duration, so with duration 2 it becomes solid after 1.5
        // seconds, when nearly opaque. Turning it off waits 25%, or 0.5 seconds, so it stops
        // hurting soon after the fade begins.
        float timerLength = duration * (wantsToEnable ? 0.75f : 0.25f);
        Timers.StartTimer(TimerIDs.AcidSurfaceDelayComplete, timerLength);
    }

    protected override void LateInitialize()
    {
        base.LateInitialize();
        this.acidTransitionTweens = new List<Tween>();
        this.cachedAcidCollisionStatus = true; // force a refresh
        SetAcidEnabled(false, 0);
    }

    private void SetAcidTilemapCollisionEnabled(bool enabled)
    {
        foreach (TilemapCollider2D tc2d in acidTilemapColliders)
        {
            tc2d.enabled = enabled;
        }
    }

    protected class ScubaTitanBossEncounterStateMachine : BossEncounter.BossEncounterStateMachine
    {
        /// <summary>
        /// Completion of the acid delay timer applies the cached status to every acid collider; any
        /// other message is passed on through StateNextHandler.
        /// </summary>
        private static void Handle(StateMachine.Instance instance, CommonMessages.TimerCompleted msg)
        {
            if (msg.TimerId == TimerIDs.AcidSurfaceDelayComplete)
            {
                ScubaTitanBossEncounter encounter = (ScubaTitanBossEncounter)instance.User;
                encounter.SetAcidTilemapCollisionEnabled(encounter.cachedAcidCollisionStatus);
            }
            else
            {
                StateMachine.StateNextHandler(instance, ref msg);
            }
        }

        protected new class Complete : Encounter.EncounterStateMachine.Complete
        {
            private static void Enter(StateMachine.Instance instance)
            {
                // lock in acid no-hurt mode
                ((ScubaTitanBossEncounter)instance.User).SetAcidEnabled(false, 1.0f);
            }
        }
    }

    protected static class TimerIDs
    {
        public const string AcidSurfaceDelayComplete = "AcidSurfaceDelayComplete";
    }
}
