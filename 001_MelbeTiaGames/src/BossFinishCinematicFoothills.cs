/*
 * Runs the BoreTitan's end-of-battle cinematic in an open area. A timeline faces the hero to the
 * boss, stops music, and sets off 3.5 s of random explosions with sound and rumble. At 4.5 s it
 * removes the boss, spawns the companion at the death spot as actor 1 and unlocks the exit door.
 * The companion dialogue at 8 s chains into GlyphSequence, where the companion walks to the glyph
 * node and speaks again. That second dialogue's callback ends the cinematic, and
 * OnCinematicComplete re-engages the companion's AI.
 */
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Cinematic for the end of a boss battle in areas (usually open areas) with no rooms.
/// </summary>
public class BossFinishCinematicFoothills : BossCinematic
{
    [Header("Boss Finish Cinematic Foothills")]
    // The FX to show during the big explosion action
    [NotNull]
    [SerializeField]
    private FX bossExplosionFX;

    // Controller rumble on boss destruction
    [SerializeField]
    private RumbleInfo bossDestructionRumble;

    // Sound for the boss destruction
    [SerializeField]
    private SoundEffect bossDestructionSFX;

    // The dialog after the boss is destoryed
    [NotNull]
    [SerializeField]
    private DialogueNode companionDialog;

    // The dialog when approaching the glyph door
    [NotNull]
    [SerializeField]
    private DialogueNode glyphDialog;

    // The dialog after the door breaks down
    [NotNull]
    [SerializeField]
    private DialogueNode glyphDialogPostDoor;

    // Where the companion should walk to
    [NotNull]
    [SerializeField]
    private Node companionGlyphWalkNode;

    #region Private Variables

    private Coroutine explosionSequenceCoroutine;
    /// <summary>
    /// Written by HideBoss and read by SpawnCompanion. Both run at 4.5 s, so HideBoss has to run
    /// first.
    /// </summary>
    private TopDown2DVector bossDeathLocation;

    /// <summary>
    /// Reads actor slot 1, which holds the companion only after SpawnCompanion has run. The
    /// component is fetched again on every access.
    /// </summary>
    private Companion CompanionActor
    {
        get
        {
            return this.GetActor(1).GetExpectedComponent<Companion>();
        }
    }

    private Talker CompanionTalker
    {
        get
        {
            return this.GetActor(1).GetExpectedComponent<Talker>();
        }
    }

    #endregion

    /// <summary>
    /// Seconds from the start. Events that share a time are added in the order their data
    /// dependencies need. The final dialogue callback ends the cinematic.
    /// </summary>
    protected override void SetupCinematicTimeline()
    {
        this.SetDuration(-1.0f);

        this.AddCinematicEvent(0.75f, this.FaceTowardsBoss);
        this.AddCinematicEvent(1.00f, this.StopBossMusic);
        this.AddCinematicEvent(1.00f, this.StartExplosionSequence);
        this.AddCinematicEvent(1.25f, this.PlayBossDestructionSFX);
        this.AddCinematicEvent(1.25f, this.DoDestructionRumble);

        this.AddCinematicEvent(4.50f, this.HideBoss);
        this.AddCinematicEvent(4.50f, this.SpawnCompanion);
        this.AddCinematicEvent(4.50f, this.UnlockSparkliteDoor);
        this.AddCinematicEvent(5.00f, this.PlayBeatBossStinger);
        this.AddCinematicEvent(7.00f, this.CheerAda);
        this.AddCinematicEvent(8.00f, this.BeginCompanionDialogue);
    }

    protected override void OnCinematicStarted()
    {
        base.OnCinematicStarted();
    }

    protected override void OnCinematicComplete()
    {
        base.OnCinematicComplete();

        // Lets the companion resume fighting after control returns.
        this.CompanionActor.ShouldAutoEngageAI = true;
        this.CompanionActor.Brain.SendMsg(new BrainAIFighter.Messages.SetEngaged()
        {
            Engaged = true,
        });

        if (this.explosionSequenceCoroutine != null)
        {
            this.StopCoroutine(this.explosionSequenceCoroutine);
            this.explosionSequenceCoroutine = null;
        }

        this.SetBossDisplayEnabled(false);
    }

    private void UnlockSparkliteDoor()
    {
        this.BossEncounter.UnlockExitDoor();
    }

    private void TurnToDoor()
    {
        // The world-space direction from the hero to the exit door, normalised to set the facing.
        Vector3 deltaToGlyphDoor = (this.BossEncounter.ExitDoorPosition - this.ControlledHero.Root.TopDownPosition).WorldSpaceVector;
        this.ControlledHero.WantsTo.FaceDirection = deltaToGlyphDoor.normalized;
    }

    private void StopBossMusic()
    {
        MusicManager.Instance.StopMusic(1f);
    }

    private void PlayBossDestructionSFX()
    {
        if (this.bossDestructionSFX)
        {
            SoundManager.Instance.PlaySound2D(this.bossDestructionSFX);
        }
    }

    private void DoDestructionRumble()
    {
        if (this.bossDestructionRumble)
        {
            RumbleManager.Instance.StartRumble(this.ControlledHero.transform.position, this.bossDestructionRumble);
        }
    }

    private void StartExplosionSequence()
    {
        // The handle is kept so OnCinematicComplete can stop the loop early.
        this.explosionSequenceCoroutine = StartCoroutine(PlayExplosionSequence(3.5f));
    }

    private IEnumerator PlayExplosionSequence(float duration)
    {
        this.GlowBoss(duration);

        if (this.bossExplosionFX != null)
        {
            Vector3 bossLocation = this.Boss.Root.Position;

            // This cast makes the sequence specific to BoreTitan bosses.
            BoreTitan bt = (BoreTitan) this.Boss;
            Vector3 anchorPosition = bt.BoreTitanAnchor.transform.position;

            // Each pass spawns two explosions. One lands within x ±64 and y -32..64 of the boss;
            // the other lands within ±32 of the anchor. A pass then waits 0.1–0.15 s, so 3.5 s
            // gives roughly 23–35 passes. Both positions are read once, before the loop.
            var timeStarted = Time.time;
            while (Time.time - timeStarted < duration)
            {
                float rand_offset_x = UnityEngine.Random.Range(-64f, 64f);
                float rand_offset_y = UnityEngine.Random.Range(-32f, 64f);

                TopDown2DVector location = new TopDown2DVector(new Vector2(bossLocation.x + rand_offset_x, bossLocation.y + rand_offset_y));
                FX explosion = WorldObject.Spawn2D<FX>(this.bossExplosionFX, location, -90);

                Vector2 anchor_offset = new Vector2(UnityEngine.Random.Range(-32f, 32f), UnityEngine.Random.Range(-32f, 32f));

                location = new TopDown2DVector(new Vector2(anchorPosition.x + anchor_offset.x, anchorPosition.y + anchor_offset.y));
                explosion = WorldObject.Spawn2D<FX>(this.bossExplosionFX, location, -90);

                float rand_time = UnityEngine.Random.Range(0.1f, 0.15f);
                yield return new WaitForSeconds(rand_time);
            }
        }
    }

    private void HideBoss()
    {
        // Records the position before the boss is removed, for SpawnCompanion.
        this.bossDeathLocation = this.Boss.Root.TopDownPosition;

        Boss boss = this.Boss;
        boss.SendMsg(new Character.Messages.Die()
        {
            DestroyImmediately = true
        });
    }

    private void SpawnCompanion()
    {
        GameLevelManager levelManager = LevelManager.Instance as GameLevelManager;
        // The new companion is snapped to the boss's death spot and stored as actor 1, which is
        // what CompanionActor and CompanionTalker read.
        levelManager.SpawnCompanionForHero(false);

        Companion companionLoaded = this.ControlledHero.Companion;
        companionLoaded.SnapTo2D(this.bossDeathLocation);

        this.SetActor(companionLoaded.gameObject, 1);
    }

    private void BeginCompanionDialogue()
    {
        // The finished callback starts GlyphSequence.
        this.CompanionTalker.Speak(this.companionDialog, null, this.HandleCompanionNodesFinished, null);
    }

    private void HandleCompanionNodesFinished(DialogueNode previousNode, DialogueNode nextNode)
    {
        StartCoroutine(GlyphSequence());
    }

    private IEnumerator GlyphSequence()
    {
        Companion companion = this.CompanionActor;

        // Timed walk, as with the companion move: the direction is fixed and the wait is distance
        // / MoveSpeed. The camera marker tweens to the same node over the same time, so the camera
        // arrives with the companion.
        TopDown2DVector delta = this.companionGlyphWalkNode.TopDownPosition - companion.Root.TopDownPosition;
        companion.WantsTo.MoveDirection = delta.GameSpaceXY.normalized;
        companion.WantsTo.MoveThrottle = 1f;

        var moveSpeed = companion.BipedController.ConfigBiped2d.MoveSpeed;
        var gameSpaceMovementMagnitude = delta.GameSpaceXY.magnitude;
        var timeToWalk = gameSpaceMovementMagnitude / moveSpeed;

        // Move camera to a position off camera that the companion is walking to
        this.CameraMarker.transform.DOMove(this.companionGlyphWalkNode.TopDownPosition.WorldSpaceVector, timeToWalk);
        this.TurnToDoor();
        yield return new WaitForSeconds(timeToWalk);

        companion.WantsTo.MoveThrottle = 0f;
        // After a 0.2 s pause the glyph dialogue starts, and its finished callback ends the
        // cinematic.
        yield return new WaitForSeconds(0.2f);

        this.CompanionTalker.Speak(this.glyphDialog, null, this.HandleCompanionGlyphNodesFinished, null);
    }

    private void HandleCompanionGlyphNodesFinished(DialogueNode previousNode, DialogueNode nextNode)
    {
        this.EndCinematic();
    }
}
