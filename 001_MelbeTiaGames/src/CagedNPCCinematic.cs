/*
 * Frees a caged NPC in a three-second cinematic. Once it starts the periodic shouting stops, the
 * hero turns toward the cage at 0.5 s, the NPC's talk trigger fires at 0.75 s and the cage door
 * opens at 1.5 s.
 */
using MelbeTiaGames.Tools;
using UnityEngine;
using UnityEngine.Events;

public class CagedNPCCinematic : CinematicManager
{
    #pragma warning disable 0414
    [Header("Caged NPC Cinematic")]
    [SerializeField]
    private UnityEvent debugEvents;
#pragma warning restore 0414

    [SerializeField][NotNull]
    Door cage;

    [SerializeField][NotNull]
    PeriodicShouter shouter;

    [SerializeField][NotNull]
    TalkTrigger npcTalkTrigger;

    void Update()
    {
        this.ProcessDebugHacks();
    }

    [System.Diagnostics.Conditional("DEBUG_HACKS")]
    void ProcessDebugHacks()
    {
        if (Input.GetKeyDown(KeyCode.T))
        {
            this.debugEvents.Invoke();
        }
    }
 
    protected override void SetupCinematicTimeline()
    {
        this.SetDuration(3f);

        this.AddCinematicEvent(0.5f, this.FacePlayerToCage);

        this.AddCinematicEvent(0.75f, this.BeginNPCDialogue);
        this.AddCinematicEvent(1.5f, this.OpenCage);
    }

    protected override void OnCinematicStarted()
    {
        base.OnCinematicStarted();
        this.shouter.StopShouting();
    }

    /// <summary>
    /// Casting to Vector2 drops z, so only the flat offset from hero to cage sets the facing.
    /// </summary>
    void FacePlayerToCage () {
        // Tells the Hero to face the cage.
        Vector2 walkDirection = (Vector2)this.cage.transform.position - (Vector2)this.ControlledHero.transform.position;
        this.ControlledHero.WantsTo.FaceDirection = walkDirection.normalized;
    }

    void BeginNPCDialogue()
    {
        this.npcTalkTrigger.Talk();
    }

    void OpenCage()
    {
        this.cage.SendMsg(new Door.Messages.Open());
    }
}
