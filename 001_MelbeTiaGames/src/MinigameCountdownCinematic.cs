/*
 * Freezes the hero for a minigame countdown. BuildCinematic creates the cinematic at runtime with
 * an empty actor list and no camera pan. Its timeline lasts the delay plus the countdown, and
 * after the delay it asks the minigame HUD to start counting.
 */
using MelbeTiaGames.Sparklite.UI;
using UnityEngine;

public class MinigameCountdownCinematic : CinematicManager
{
    [Header("MinigameCountdown Cinematic")]
    [SerializeField]
    private int countdownTime;
    
    private float initialDelay = 1f;
    
    private MinigameHUD MinigameHUD { get; set; }
    public int CountdownTime
    {
        get => this.countdownTime;
        set => this.countdownTime = value;
    }
    
    /// <summary>
    /// Only sets fields on the new component; the caller still has to call StartCinematic.
    /// </summary>
    public static MinigameCountdownCinematic BuildCinematic(float initialDelay, int countdownTime, MinigameHUD minigameHUD)
    {
        var cinematicGameObject = new GameObject("MinigameCountdown Cinematic");
        MinigameCountdownCinematic minigameCinematic = cinematicGameObject.AddComponent<MinigameCountdownCinematic>();
        minigameCinematic.countdownTime = countdownTime;
        minigameCinematic.initialDelay = initialDelay;
        minigameCinematic.MinigameHUD = minigameHUD;
            
        minigameCinematic.Actors = new System.Collections.Generic.List<GameObject>();
            
        minigameCinematic.PlayAtCameraPosition = true;

        return minigameCinematic;
    }

    protected override void SetupCinematicTimeline()
    {
        // Example: initialDelay 1 and countdownTime 3 give a 4-second cinematic whose countdown
        // starts at 1 second.
        this.SetDuration(this.CountdownTime + this.initialDelay);

        this.AddCinematicEvent(this.initialDelay, this.BeginCountdown);
    }

    protected override void OnCinematicStarted()
    {
        base.OnCinematicStarted();
        
        this.ControlledHero.WantsTo.MoveThrottle = 0.0f;
    }

    void BeginCountdown()
    {
        // Without a HUD, the cinematic still runs its full duration but shows no countdown.
        if(this.MinigameHUD != null)
        {
            this.MinigameHUD.BeginCountdown(this.CountdownTime);

        }
    }
}
