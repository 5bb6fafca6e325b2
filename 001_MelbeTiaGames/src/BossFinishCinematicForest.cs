/*
 * Plays the boss-defeat cinematic as a fixed 8.25-second timeline whose callbacks fire at the
 * offsets listed in SetupCinematicTimeline. The explosion burst runs as a coroutine. Its handle is
 * kept in explosionSequenceCoroutine so that OnCinematicComplete can stop it if the cinematic ends
 * first, after which the boss display is turned off. The boss is removed mid-timeline by a Die
 * message, and the last events turn the hero toward the exit door once it opens.
 */
using DG.Tweening;
using MelbeTiaGames.Tools;
using System.Collections;
using UnityEngine;

public class BossFinishCinematicForest : BossCinematic
{
    [Header("Boss Finish Cinematic")]
    [SerializeField, NotNull] private FX bossExplosionFX;
    [SerializeField] private RumbleInfo bossDestructionRumble;
    [SerializeField] private SoundEffect bossDestructionSFX;
    
    /// <summary>
    /// Handle for the running explosion coroutine, set at the 1-second event and cleared when the
    /// cinematic completes.
    /// </summary>
    private Coroutine explosionSequenceCoroutine;

    #region Cinematic events
    /// <summary>
    /// Events with the same offset, such as the two at 1.25 seconds, are added back to back. The
    /// 3.5-second explosion run started at 1 second lasts until 4.5 seconds, the moment HideBoss
    /// fires.
    /// </summary>
    protected override void SetupCinematicTimeline()
    {
        this.SetDuration(8.25f);
        this.AddCinematicEvent(0.75f, this.FaceTowardsBoss);
        this.AddCinematicEvent(1f, this.StopBossMusic);
        this.AddCinematicEvent(1f, this.StartExplosionSequence);
        this.AddCinematicEvent(1.25f, this.PlayBossDestructionSFX);
        this.AddCinematicEvent(1.25f, this.DoDestructionRumble);
        this.AddCinematicEvent(4.5f, this.HideBoss);
        this.AddCinematicEvent(5.5f, this.PlayBeatBossStinger);
        this.AddCinematicEvent(7f, this.CheerAda);
        this.AddCinematicEvent(7f, this.OpenSparkliteDoor);
        this.AddCinematicEvent(8.25f, this.TurnToDoor);
    }

    protected override void OnCinematicStarted()
    {
        base.OnCinematicStarted();
        // The camera eases to 48 units above the boss over half a second.
        this.MoveCameraToPosition(this.Boss.transform.position + new Vector3(0f, 48f, 0f), 0.5f, Ease.OutQuint);
    }

    protected override void OnCinematicComplete()
    {
        base.OnCinematicComplete();

        // Stopping the coroutine here keeps explosions from spawning after the cinematic has
        // ended; the null check covers a completion that comes before the 1-second event ran.
        if (this.explosionSequenceCoroutine != null)
        {
            this.StopCoroutine(this.explosionSequenceCoroutine);
            this.explosionSequenceCoroutine = null;
        }

        this.SetBossDisplayEnabled(false);
    }

    void OpenSparkliteDoor()
    {
        this.BossEncounter.OpenExitDoor();
    }

    void TurnToDoor()
    {
        var direction = this.BossEncounter.ExitDoorPosition - this.ControlledHero.Root.TopDownPosition;
        // Only the facing is set and the throttle is left alone, so the hero turns on the spot
        // toward the opened door.
        this.ControlledHero.WantsTo.FaceDirection = direction.WorldSpaceVector.normalized;
    }

    void StopBossMusic()
    {
        Singleton<MusicManager>.Instance.StopMusic(1f);
    }

    void PlayBossDestructionSFX()
    {
        if (this.bossDestructionSFX)
        {
            Singleton<SoundManager>.Instance.PlaySound2D(this.bossDestructionSFX);
        }
    }

    void DoDestructionRumble()
    {
        if (this.bossDestructionRumble)
        {
            Singleton<RumbleManager>.Instance.StartRumble(this.ControlledHero.transform.position, this.bossDestructionRumble);
        }
    }

    void StartExplosionSequence()
    {
        this.explosionSequenceCoroutine = this.StartCoroutine(this.PlayExplosionSequence(3.5f));
    }

    IEnumerator PlayExplosionSequence(float duration)
    {
        this.GlowBoss(duration);

        if (this.bossExplosionFX != null)
        {
            // The position is read once, so explosions keep clustering where the boss stood when
            // the sequence began.
            Vector3 bossLocation = this.Boss.Root.Position;

            var timeStarted = Time.time;
            // Each pass spawns one effect and then waits 0.1 to 0.15 seconds, so a 3.5-second run
            // spawns roughly 23 to 35 effects.
            while (Time.time - timeStarted < duration)
            {
                float minDeltaX = -64f;
                float maxDeltaX = 64f;
                // The offsets form a box 128 wide and 96 tall around the boss, weighted upward: y
                // runs from 32 below to 64 above.
                float deltaX = Random.Range(minDeltaX, maxDeltaX);

                float minDeltaY = -32f;
                float maxDeltaY = 64;
                float deltaY = Random.Range(minDeltaY, maxDeltaY);

                TopDown2DVector location = new TopDown2DVector(new UnityEngine.Vector2(bossLocation.x + deltaX, bossLocation.y + deltaY));
                WorldObject.Spawn2D<FX>(this.bossExplosionFX, location, -90f);

                float waitTimeMin = 0.1f;
                float waitTimeMax = 0.15f;
                var waitTime = UnityEngine.Random.Range(waitTimeMin, waitTimeMax);
                yield return new UnityEngine.WaitForSeconds(waitTime);
            }
        }
    }

    private void HideBoss()
    {
        Character.Messages.Die dieMessage = new Character.Messages.Die();
        dieMessage.DestroyImmediately = true;
        // Sent at 4.5 seconds, the same moment the explosion run ends.
        this.Boss.SendMsg(dieMessage);
    }

    #endregion 
}
