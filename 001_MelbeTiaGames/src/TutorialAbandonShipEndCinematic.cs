/*
 * Plays the tutorial cutscene where the companion robot turns on the hatch switch, as a chain of
 * callbacks. A timeline event starts the first companion line. Each dialogue's completion handler
 * then starts the next coroutine: a lightning strike with rumble and sound, a walk to the hatch
 * switch that turns it on, and a final strike before EndCinematic. The steps run strictly in
 * order, because each one is started only by the previous dialogue's callback. SetDuration gets
 * -1, and the cinematic ends through the explicit EndCinematic call in the last coroutine.
 */
using System.Collections;
using UnityEngine;
using MelbeTiaGames.Tools;

public class TutorialAbandonShipEndCinematic : CinematicManager {
    [Header( "AbandonShip End Cinematic" )]
    [NotNull(IgnorePrefab = true), SerializeField] private StepSwitch hatchSwitch;

    [NotNull(IgnorePrefab = true), SerializeField] private Curve bigLightningCurve;
    [NotNull(IgnorePrefab = true), SerializeField] private RumbleInfo bigRumble;
    [NotNull(IgnorePrefab = true), SerializeField] private SoundEffect explosionSFX1;
    [NotNull(IgnorePrefab = true), SerializeField] private SoundEffect explosionSFX2;

    [Header( "Dialogue Nodes" )]
    [NotNull, SerializeField] private DialogueNode switchMiscalibratedNode;
    [NotNull, SerializeField] private DialogueNode noTimeNode;
    [NotNull, SerializeField] private DialogueNode abandonShipNode;

    /// <summary>
    /// Both thresholds are squared so they compare directly with sqrMagnitude. 16 stops the
    /// companion within 4 units of the switch, and 400 makes its throttle taper once it is inside
    /// 20 units.
    /// </summary>
    [SerializeField] private float stopDistanceSqr = 16.0f;
    [SerializeField] private float slowDownDistanceSqr = 400.0f;

    protected override void SetupCinematicTimeline() {
        SetDuration( -1.0f );

        AddCinematicEvent( 1.5f, BeginRobotDialogue );
    }

    protected override void OnCinematicStarted() {
        base.OnCinematicStarted();
        // Zeroes the hero's throttle as the cinematic starts, so the hero stands still while the
        // companion acts.
        ControlledHero.WantsTo.MoveThrottle = 0.0f;
    }

    protected override void OnCinematicComplete() {
        base.OnCinematicComplete();
        Hero playerRoot = Player.FromIndex( 0 ).PlayerObject.GetComponent<Hero>();
        // When the cinematic finishes, the companion's Brain gets PauseControl with this cinematic
        // as the controlling object.
        playerRoot.Companion.gameObject.GetComponentInChildren<Brain>().SendMsg( new Brain.Messages.PauseControl() {
            ExternallyControllingObject = this
        } );
    }

    private void BeginRobotDialogue() {
        ControlledCompanion.Talk( switchMiscalibratedNode, -1.0f, HandleSwitchMiscalibratedDialogueNodeComplete );
    }

    private void HandleSwitchMiscalibratedDialogueNodeComplete( DialogueNode previousNode, DialogueNode rootNode ) {
        StartCoroutine( WaitAndThunder() );
    }

    private IEnumerator WaitAndThunder() {
        yield return new WaitForSeconds( 0.5f );
        DoBigLightning();
        yield return new WaitForSeconds( 0.5f );
        ControlledCompanion.Talk( noTimeNode, -1.0f, HandleNoTimeDialogueNodeComplete );
    }

    private void HandleNoTimeDialogueNodeComplete( DialogueNode previousNode, DialogueNode rootNode ) {
        StartCoroutine( MoveRobotToSwitch() );
    }

    private IEnumerator MoveRobotToSwitch() {
        // Polls once per frame with no timeout, so the coroutine keeps yielding until the
        // companion gets within range.
        while ( !TickRobotMoveToDestination( hatchSwitch.Root.TopDownPosition, stopDistanceSqr, slowDownDistanceSqr ) ) {
            yield return null;
        }

        ControlledHero.WantsTo.FaceDirection = Vector2.right;
        ControlledCompanion.WantsTo.FaceDirection = Vector2.down;
        // The move helper leaves the last throttle in place when it reports arrival, so it is
        // cleared here.
        ControlledCompanion.WantsTo.MoveThrottle = 0.0f;
        yield return new WaitForSeconds( 0.5f );

        hatchSwitch.DebugTurnOn();
        hatchSwitch.SetPressureDetectEnabled( false );

        yield return new WaitForSeconds( 0.5f );

        ControlledCompanion.Talk( abandonShipNode, -1.0f, HandleFinalDialogueNodeComplete );
    }

    private void DoBigLightning() {
        Singleton<CameraManager>.Instance.GetCurrentWeatherEffect().DoLightning( bigLightningCurve );
        Singleton<RumbleManager>.Instance.StartRumble( ControlledHero.transform.position, bigRumble );

        Singleton<SoundManager>.Instance.PlaySound2D( explosionSFX1 );
    }

    /// <summary>
    /// Same as DoBigLightning except that it plays the second explosion sound.
    /// </summary>
    private void DoLastLightning() {
        Singleton<CameraManager>.Instance.GetCurrentWeatherEffect().DoLightning( bigLightningCurve );
        Singleton<RumbleManager>.Instance.StartRumble( ControlledHero.transform.position, bigRumble );

        Singleton<SoundManager>.Instance.PlaySound2D( explosionSFX2 );
    }

    private void HandleFinalDialogueNodeComplete( DialogueNode previousNode, DialogueNode rootNode ) {
        StartCoroutine( WaitAndEndCinematic() );
    }

    private IEnumerator WaitAndEndCinematic() {
        yield return new WaitForSeconds( 0.5f );
        DoLastLightning();
        // The cinematic ends in the same frame as the final strike, with no wait after it.
        EndCinematic();
    }

    // Private Methods (Robot Move-To)

    private bool TickRobotMoveToDestination(TopDown2DVector destinationPosition, float completeDistanceSqr, float slowDownDistanceSqr) {
        TopDown2DVector toDestination = destinationPosition - ControlledCompanion.Root.TopDownPosition;
        // Once inside the stop radius it returns true without writing any movement wishes.
        if ( toDestination.GameSpaceXY.sqrMagnitude > completeDistanceSqr ) {
            ControlledCompanion.WantsTo.MoveDirection = toDestination.GameSpaceXY.normalized;
            ControlledCompanion.WantsTo.FaceDirection = ControlledCompanion.WantsTo.MoveDirection;
            // Mathf.Lerp clamps t to 0..1, so the throttle scales with squared distance. At 10
            // units, 100/400 gives 0.25, and from 20 units out it is full speed.
            ControlledCompanion.WantsTo.MoveThrottle = Mathf.Lerp( 0.0f, 1.0f, toDestination.GameSpaceXY.sqrMagnitude / slowDownDistanceSqr );
            return false;
        }

        return true;
    }
}
