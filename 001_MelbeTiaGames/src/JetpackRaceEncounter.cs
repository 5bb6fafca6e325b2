using UnityEngine;
using MelbeTiaGames.Tools;

/// <summary>
/// An Encounter that is used to manage the racing minigame in the Jetpack Race room.
/// The intro dialogue starts the encounter, which has the racer fly up to a point where the
/// race will take place, shows the player the the destination, and lets them begin as soon as they are ready.
/// 
/// The encounter manages the FX that flag, and when the user enters end of the room, the encounter is complete.
/// </summary>
public class JetpackRaceEncounter : Encounter
{
    [Header("Jetpack Race")]
    [SerializeField]
    [Tooltip("Key with which to store whether or not the race has begun.")]
    private SaveGameKey raceHasStartedKey;

    [SerializeField]
    [Tooltip("Key with which to store whether or not the racer won.")]
    private SaveGameKey playerWonKey;

    [SerializeField]
    [Tooltip("Prefab that shows the player where to go.")]
    private FXCompassDisplay fxCompassDisplayPrefab;
    private JetpackRacer racer;

    private Node startingLine;
    private FinishLineFX finishLineFX;

    private FXCompassDisplay spawnedCompassDisplay;

    private RoomGridBlueprintUtilities.RoomGridCompass raceCompass;

    private bool playerEnteredFinishLine;

    private bool hasBeenSetUp;
    /// <summary>
    /// Runs once; later calls are ignored, so the handlers are subscribed a single time and the
    /// first racer and finish line are the ones kept.
    /// </summary>
    public void SetupInstance(JetpackRacer racer, Node startingPosition, FinishLineFX finishLineFX)
    {
        if (this.hasBeenSetUp)
        {
            return;
        }

        this.startingLine = startingPosition;
        this.finishLineFX = finishLineFX;

        // The finish line stays hidden until the race moves into progress.
        this.finishLineFX.gameObject.SetActive(false);
        this.finishLineFX.FinishLineEntered += this.HandlePlayerEnterFinishLine;

        this.racer = racer;
        this.racer.FinishedRacing += this.HandleRacerFinishedRacing;

        this.hasBeenSetUp = true;
    }

    protected override bool CheckForSuccess()
    {
        return this.playerEnteredFinishLine;
    }

    protected override bool CheckForFailure()
    {
        return false;
    }

    protected override void OnInProgressEnter()
    {
        SetSaveGameTempBool(this.raceHasStartedKey, true);

        this.racer.SetTalkingEnabled(false);
        this.racer.GoToRacingHeight();

        this.finishLineFX.gameObject.SetActive(true);

        var raceCompass = this.CreateCompassForRace();
        // The time limit and the racer's flight time both come from this one estimate, so they
        // always match.
        this.expectedRaceTime = this.GetEstimatedTimeFromCompass(raceCompass);

        this.raceCompass = raceCompass;

        // Failure comes only from this time limit running out, since CheckForFailure never reports
        // failure.
        this.SetTimeLimit(this.expectedRaceTime);
    }

    /// <summary>
    /// Stays -1 until OnInProgressEnter sets it, so the race must enter progress before playing.
    /// </summary>
    private float expectedRaceTime = -1;

    protected override void OnPlayingEnter()
    {
        this.racer.RaceToPoint(this.finishLineFX.JetpackRacerDestinationPoint, this.expectedRaceTime);

        // Show the player the direction to the end
        GameObject player = Player.FromIndex(0).PlayerObject;
        // The compass spawns at the origin and then follows the first player.
        this.spawnedCompassDisplay = WorldObject.Spawn2D(this.fxCompassDisplayPrefab, TopDown2DVector.Zero, -90);
        this.spawnedCompassDisplay.SetCompass(this.raceCompass);
        this.spawnedCompassDisplay.SetFollowTarget(player.transform);
    }

    protected override void OnInProgressExit()
    {
        // Hide the player where to go
        this.finishLineFX.SendMsg(new FX.Messages.Die());
        // Assumes OnPlayingEnter spawned the compass; a null display here would throw.
        this.spawnedCompassDisplay.Die(false);
        this.spawnedCompassDisplay = null;
    }

    protected override void OnFailEnter()
    {
        SetSaveGameTempBool(this.playerWonKey, false);
    }

    protected override void OnSuccessEnter()
    {
        SetSaveGameTempBool(this.playerWonKey, true);
    }

    private static void SetSaveGameTempBool(SaveGameKey key, bool value)
    {
        ApplicationManager.Instance.CurrentSaveGameData.TempNPCTalkProgression.SetBool(key, value);
    }

    private RoomGridBlueprintUtilities.RoomGridCompass CreateCompassForRace()
    {
        var worldBp = ApplicationManager.Instance.CurrentSaveGameData.CurrentWorldBlueprint.WorldGrid;
        var finishLineCell = RoomGridBlueprintSearcher.GetFirstCellMachingCriteria(
            worldBp, 
            (r)=>r.PointOfInterestTagsToSpawn == PointOfInterestTags.JetpackRacerFinishLine);

        return RoomGridBlueprintUtilities.CalculateRoomDistances(worldBp, finishLineCell, false);
    }

    /// <summary>
    /// Counts rooms from the first cell tagged JetpackRacer to the finish line's cell.
    /// </summary>
    private float GetEstimatedTimeFromCompass(RoomGridBlueprintUtilities.RoomGridCompass compass)
    {
        var worldBp = ApplicationManager.Instance.CurrentSaveGameData.CurrentWorldBlueprint.WorldGrid;
        var jetpackBirdCell = RoomGridBlueprintSearcher.GetFirstCellMachingCriteria(
            worldBp,
            (r) => r.PointOfInterestTagsToSpawn == PointOfInterestTags.JetpackRacer);

        int roomDistance = compass.GetDistanceFromCell(jetpackBirdCell);

        // Hackily estimate the time by calling it ~480 pixels per room, at a speed of ~110 pixels per second
        int pixelDistance = 480 * roomDistance;
        float travelSpeed = 110.0f;
        // For 3 rooms: 1440 pixels / 110 = about 13.1 seconds, times 1.25 gives about 16.4 seconds
        // of slack.
        float timeToTravel = (pixelDistance / travelSpeed) * 1.25f;

        return timeToTravel;
    }

    /// <summary>
    /// The racer reaching its point only restores it to normal; it does not decide who won.
    /// </summary>
    private void HandleRacerFinishedRacing()
    {
        // Make the player able to talk to the Jetpack NPC again
        this.racer.SetTalkingEnabled(true);
        this.racer.EndRacingHeight();
    }

    private void HandlePlayerEnterFinishLine()
    {
        this.playerEnteredFinishLine = true;
    }
}
