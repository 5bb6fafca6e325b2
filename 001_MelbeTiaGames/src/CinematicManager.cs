/*
 * Runs a scripted sequence. Subclasses fill in a timeline through SetupCinematicTimeline, which
 * sets a duration and timed callbacks. StartCinematic then fades the HUD, pauses the brains of the
 * hero, companion and listed actors, creates a camera marker for the cinematic camera, and starts
 * the RunCinematic coroutine. That coroutine advances per-event timers each frame, and a completed
 * timer's id is the index of the callback that Handle invokes. EndCinematic undoes the setup: it
 * restores the HUD, stops the camera, destroys the marker and resumes the actors, then notifies
 * listeners and raises CinematicComplete. IsRunning depends on the coroutine handle, so calling
 * StartCinematic while running does nothing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using MelbeTiaGames;
using MelbeTiaGames.Sparklite.UI;
using MelbeTiaGames.StateMachine;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Abstract base for cinematics. Subclasses override SetupCinematicTimeline and OnCinematicStarted,
/// and a sequence with no fixed length has to call EndCinematic itself.
/// </summary>
public abstract class CinematicManager : RBMonoBehaviour, IMessageReceiver
{
    /// <summary>
    /// Passed to CameraManager.StartCinematicCamera when the cinematic starts.
    /// </summary>
    [SerializeField]
    [Tooltip("Unflag to turn off letterboxing.")]
    private bool useLetterbox = true;
    
    // Prevents the Cinematic from panning the camera to the manager, and just stays at the current position
    [SerializeField]
    [Tooltip("If flagged, snaps the Cinematic Manager to the camera's current position to prevent panning to it.")]
    private bool playAtCameraPosition;
    
    [SerializeField]
    [Tooltip("Flag to automatically add take control of the player when the cinematic starts.")]
    private bool isPlayerAnActor = true;
        
    [SerializeField]
    [Tooltip("Flag to automatically add take control of the hero's companion when the cinematic starts.")]
    private bool isCompanionAnActor = true;
    
    /// <summary>
    /// Scene objects whose brains are paused for the cinematic. Null entries, including those
    /// padded in by SetActor, are skipped when taking and releasing control.
    /// </summary>
    [SerializeField]
    [Tooltip("Actors are participants in the cinematic.")]
    private List<GameObject> actors;

    [SerializeField][Tooltip("Optional sound to play when the cinematic ends.")]
    private SoundEffect endCinematicSFX;
    
    /// <summary>
    /// Raised at the end of OnCinematicComplete, after the CinematicEnded notification has gone to
    /// all listeners.
    /// </summary>
    public event Action CinematicComplete;
    
    /// <summary>
    /// True from the end of StartCinematic until EndCinematic clears the coroutine handle.
    /// </summary>
    public bool IsRunning => this.updateCoroutine != null;

    public bool PlayAtCameraPosition
    {
        get => this.playAtCameraPosition;
        set => this.playAtCameraPosition = value;
    }
    
    public NotificationListeners NotificationListeners { get; private set; }

    protected Hero ControlledHero { get; private set; }
    
    protected Companion ControlledCompanion { get; private set; }

    protected GameObject CameraMarker { get; private set; }

    protected List<GameObject> Actors
    {
        get => this.actors;
        set => this.actors = value;
    }

    /// <summary>
    /// Seconds the playback runs before it ends itself. A negative value keeps it running until
    /// EndCinematic is called.
    /// </summary>
    private float duration;
    private Coroutine updateCoroutine;
    private Tween cameraMoveTween;
    private float timeRunning;
    /// <summary>
    /// Holds the scheduled time of each event. RunCinematic copies the remaining times from here
    /// into a fresh timer set that it advances itself.
    /// </summary>
    private TimerSet eventTimers;
    /// <summary>
    /// The index in this list doubles as the timer id, as a string, in both timer sets.
    /// </summary>
    private List<UnityAction> eventCallbacks;
    /// <summary>
    /// Set by EndCinematic and reset only in Initialize. CanBePlayedByInteractable reads it.
    /// </summary>
    private bool isCinematicComplete;
    
    /// <summary>
    /// Static, so one dispatcher serves every CinematicManager instance.
    /// </summary>
    private static MessageDispatcher<CinematicManager> dispatcher =
        new MessageDispatcher<CinematicManager>();

    public static class Notify
    {
        public struct CinematicStarted
        {
            public CinematicManager Cinematic { get; set; }
        }

        public struct CinematicEnded
        {
            public CinematicManager Cinematic { get; set; }
        }
    }

    /// <summary>
    /// Subclasses may override this. The base class ignores the request.
    /// </summary>
    public virtual void Skip()
    {
        // No Skip by default.
    }

    /// <summary>
    /// Starts the Cinematic.
    /// </summary>
    public void StartCinematic()
    {
        this.StartCinematic(1f);
    }

    /// <summary>
    /// Starts the Cinematic.
    /// </summary>
    /// <param name="easeInDuration">Duration it takes for the camera to pan to this cinematic.</param>
    public void StartCinematic(float easeInDuration)
    {
        // A running cinematic is not set up twice; the second call is simply ignored.
        if (this.IsRunning)
        {
            return;
        }

        // Clearing callbacks and timers before SetupCinematicTimeline re-adds them stops a replay
        // from doubling its events. It also keeps the timer ids in step with the list indices.
        this.ResetCinematic();
        // Must run before StartCinematicCamera, which receives the duration that the timeline
        // sets.
        this.SetupCinematicTimeline();

        // Fade out the HUD, if there is one
        UIDialog hud = LevelManager.Instance.SpawnedHUD;
        // The as-cast gives null when no HUD was spawned or the dialog is another UIDialog type,
        // so only a HUD is faded.
        if (hud as HUD != null)
        {
            (hud as HUD).FadeOut(0.5f);
        }

        this.TakeControlOfActors();
        // The marker is a child at zero local offset, so it starts at this manager's position
        // unless it is snapped to the camera below.
        this.CreateCameraMarker();
        if (this.playAtCameraPosition)
        {
            this.CameraMarker.transform.position = CameraManager.Instance.Camera.transform.position;
        }

        CameraManager.Instance.StartCinematicCamera(this.CameraMarker.transform, this.duration, easeInDuration, this.useLetterbox);

        this.OnCinematicStarted();
        // The handle is assigned last, so IsRunning becomes true only after setup has finished.
        this.updateCoroutine = this.StartCoroutine(this.RunCinematic());
    }

    /// <summary>
    /// Set the duration of the cinematic to the specified seconds.
    /// </summary>
    /// <param name="duration">Amount of time this cinematic should run. Pass in -1 for the Cinematic's camera to pan back to its original position.</param>
    public void SetDuration(float duration)
    {
        // A duration change during playback is refused with an error and has no effect.
        // RunCinematic reads this field every frame.
        if (this.IsRunning)
        {
            Debug.LogErrorFormat(
                "Trying to Set Duration on a Cinematic [{0}] that's already running. This is not allowed.",
                this.gameObject.name);
            return;
        }

        this.duration = duration;
    }

    /// <summary>
    /// Adds a cinematic event.
    /// </summary>
    /// <param name="time">Time within the cinematic to run the event</param>
    /// <param name="eventCallback">Event callback to invoke</param>
    public void AddCinematicEvent(float time, UnityAction eventCallback)
    {
        // Example: with two events already added, this callback gets index 2 and a timer named "2"
        // set to time seconds.
        int timerId = this.eventCallbacks.Count;
        this.eventCallbacks.Add(eventCallback);
        this.eventTimers.StartTimer(timerId.ToString(), time);
    }

    /// <summary>
    /// Gets an actor at the specified index.
    /// </summary>
    /// <param name="index">Index.</param>
    public GameObject GetActor(int index)
    {
        // An out-of-range index throws instead of returning null, and the message reports the
        // current actor count.
        if((index < 0) || (index >= this.actors.Count))
        {
            throw new IndexOutOfRangeException(
               string.Format("Trying to GetActor at index [{0}], but only {1} actors have been assigned.", index, this.actors.Count));
        }

        return this.actors[index];
    }

    /// <summary>
    /// Sets an actor at a specified index.
    /// </summary>
    /// <param name="actor">Actor.</param>
    /// <param name="index">Index.</param>
    public void SetActor(GameObject actor, int index)
    {
        // A negative index throws. An index past the end pads the list with nulls: with 2 actors
        // and index 4, three nulls are added, the list grows to 5, and the actor goes in the last
        // slot.
        if(index < 0)
        {
            throw new IndexOutOfRangeException(
                string.Format("Trying to SetActor at index [{0}], which is not allowed.", index));
        }
        else if(index >= this.actors.Count)
        {
            // Pad any missing allocations
            this.actors.AddRange(new GameObject[index - this.actors.Count + 1]);
        }

        this.actors[index] = actor;
    }
    
    /// <summary>
    /// Forwards any struct message to the shared static dispatcher, with this instance as the
    /// receiver.
    /// </summary>
    public virtual void SendMsg<T>(T msg) where T : struct
    {
        // The type is one of possible arguments to Dispatch, meaning it will use
        // the specified dispatcher, then we can just pass the message as-is
        dispatcher.Dispatch(this, msg);
    }
    
    /// <summary>
    /// Always playable before the first completion. After that, only if the interactable allows
    /// replays.
    /// </summary>
    public virtual bool CanBePlayedByInteractable(CinematicInteractable cinematicInteractable)
    {
        return !isCinematicComplete || cinematicInteractable.CanBeReplayed;
    }
    
    void Handle(CommonMessages.TimerCompleted timerCompleted)
    {
        // Timer ids are callback indices written as strings, so parsing the id gives the list
        // position directly.
        int timerId = int.Parse(timerCompleted.TimerId);
        this.eventCallbacks[timerId]();
    }

    protected override void Initialize()
    {
        base.Initialize();
        // The timer set and callback list exist only after Initialize, so AddCinematicEvent and
        // StartCinematic rely on it having run first.
        this.eventTimers = new TimerSet(this);
        this.eventCallbacks = new List<UnityAction>();
        this.NotificationListeners = new NotificationListeners();
        this.isCinematicComplete = false;
    }
    
    protected override void LateInitialize()
    {
    }
    
    protected virtual void SetupCinematicTimeline()
    {
    }

    protected virtual void OnCinematicStarted()
    {
        this.NotificationListeners.SendMessageToAll<CinematicManager.Notify.CinematicStarted>(new CinematicManager.Notify.CinematicStarted { Cinematic = this }); 
    }

    protected virtual void OnCinematicComplete()
    {
        this.NotificationListeners.SendMessageToAll<CinematicManager.Notify.CinematicEnded>(new CinematicManager.Notify.CinematicEnded { Cinematic = this });
        // The null check skips raising the event when nothing has subscribed.
        if (this.CinematicComplete != null)
        {
            this.CinematicComplete();
        }
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        // The null check covers the case where CameraManager.Instance is gone. The cinematic
        // camera is stopped only if this cinematic was still running.
        if (CameraManager.Instance != null)
        {
            if (this.IsRunning)
            {
                CameraManager.Instance.StopCinematicCamera();
            }
        }
    }

    protected void MoveCameraToPosition(Vector3 worldPosition, float duration = 0f, Ease easing = Ease.OutQuint)
    {
        // Only one camera tween runs at a time. A running move is killed where it is, without
        // jumping to its end, before the new one starts.
        if (this.cameraMoveTween != null)
        {
            this.cameraMoveTween.Kill(false);
            this.cameraMoveTween = null;
        }

        // A zero or negative duration snaps the marker at once, with no tween.
        if (duration <= 0f)
        {
            this.CameraMarker.transform.position = worldPosition;
            return;
        }

        this.cameraMoveTween =
            DOTween.To(() => this.CameraMarker.transform.position,
                p => this.CameraMarker.transform.position = p,
                worldPosition,
                duration);
        this.cameraMoveTween.SetEase(easing);
        // Clears the field when the tween finishes, so a later call has nothing to kill.
        this.cameraMoveTween.OnComplete(() => this.cameraMoveTween = null);
    }

    protected void EndCinematic()
    {
        // Stopping the playback coroutine here is how a negative-duration loop ends. Coroutines
        // that subclasses start on their own keep running.
        if (this.updateCoroutine != null)
        {
            this.StopCoroutine(this.updateCoroutine);
        }

        // Fade in the HUD, if there is one
        UIDialog hud = LevelManager.Instance.SpawnedHUD;
        if (hud as HUD != null)
        {
            (hud as HUD).FadeIn(0.5f);
        }
        
        this.PlayEndCinematicSFX();

        
        // Any remaining marker tween is killed after the camera stops and before the marker it
        // animates is destroyed.
        CameraManager.Instance.StopCinematicCamera();
        if (this.cameraMoveTween != null)
        {
            this.cameraMoveTween.Kill(false);
            this.cameraMoveTween = null;
        }

        this.DestroyCameraMarker();
        this.ReleaseActors();
        // Clearing the handle makes IsRunning false, so the cinematic can be started again.
        this.updateCoroutine = null;
        this.isCinematicComplete = true;
        // Listeners and the CinematicComplete event run last, after the actors have been released.
        this.OnCinematicComplete();
    }

    protected static bool TickFighterMoveToDestination(Fighter fighter, TopDown2DVector destinationPosition)
    {
        // Defaults: full throttle, done within 2 units (4 squared), and slowing down inside 8
        // units (64 squared).
        return TickFighterMoveToDestination(fighter, destinationPosition, 1f, 4f, 8f * 8f);
    }

    /// <summary>
    /// Called once per tick. Returns true when the fighter has arrived or is null; otherwise it
    /// steers the fighter and returns false.
    /// </summary>
    protected static bool TickFighterMoveToDestination(Fighter fighter, TopDown2DVector destinationPosition, float desiredMoveThottle, float completeDistanceSqr, float slowDownDistanceSqr)
    {
        if (fighter != null)
        {
            Vector2 vectorToNode = (destinationPosition - fighter.Root.TopDownPosition).GameSpaceXY;
            if (vectorToNode.sqrMagnitude > completeDistanceSqr)
            {
                fighter.WantsTo.MoveDirection = vectorToNode.normalized;
                fighter.WantsTo.FaceDirection = fighter.WantsTo.MoveDirection;
                // Mathf.Lerp clamps its factor, so throttle scales with squared distance up to the
                // full value. With slowDownDistanceSqr 64 and a fighter 4 units away, 16/64 gives
                // a quarter of desiredMoveThottle; beyond 8 units the throttle is full.
                fighter.WantsTo.MoveThrottle = Mathf.Lerp(0f, desiredMoveThottle, vectorToNode.sqrMagnitude / slowDownDistanceSqr);
                return false;
            }
            else
            {
                // On arrival only the throttle is zeroed; the direction fields keep their last
                // values.
                fighter.WantsTo.MoveThrottle = 0f;
            }
        }

        return true;
    }

    private void ResetCinematic()
    {
        this.eventCallbacks.Clear();
        this.eventTimers.StopAllTimers();
    }

    private void TakeControlOfActors()
    {
        if (this.isPlayerAnActor)
        {
            // The hero is always taken from player index 0 and kept in ControlledHero, so
            // ReleaseActors can resume the same object.
            this.ControlledHero = Player.FromIndex(0).PlayerObject.GetComponent<Hero>();
            this.TakeControlOfActor(this.ControlledHero.gameObject);
        }

        if (this.isCompanionAnActor)
        {
            Hero player = Player.FromIndex(0).PlayerObject.GetComponent<Hero>();
            // ControlledCompanion is set only when the hero has a companion. ReleaseActors skips
            // the companion when this is null.
            if (player.Companion != null)
            {
                this.ControlledCompanion = player.Companion;
                this.TakeControlOfActor(this.ControlledCompanion.gameObject);
            }
        }

        foreach (GameObject actor in this.actors)
        {
            if (actor != null)
            {
                this.TakeControlOfActor(actor);
            }
        }
    }

    private void TakeControlOfActor(GameObject actor)
    {
        Brain actorBrain = actor.GetComponentInChildren<Brain>();
        if (actorBrain != null)
        {
            // If something else already controls the brain, this only logs a warning; the pause
            // message is still sent.
            if (actorBrain.IsInExternalControl)
            {
                Debug.LogWarningFormat(
                    "Cinematic [{0}] is trying to take control of a brain for object [{1}] that is already in External Control by object [{2}]. Can you wait for it to be done? Be sure to not assume you have control.",
                    this.name,
                    actorBrain.ControlledObject.name,
                    actorBrain.ExternallyControllingObject.name);
            }

            // Objects without a Brain in their children are left alone.
            actorBrain.SendMsg<Brain.Messages.PauseControl>(
                new Brain.Messages.PauseControl { ExternallyControllingObject = this });
        }
    }

    private void ReleaseActors()
    {
        if (this.isPlayerAnActor)
        {
            // Relies on ControlledHero having been set by TakeControlOfActors under the same
            // isPlayerAnActor flag.
            Brain playerBrain = this.ControlledHero.GetComponentInChildren<Brain>();
            if (playerBrain != null)
            {
                playerBrain.SendMsg<Brain.Messages.ResumeControl>(
                    new Brain.Messages.ResumeControl { ExternallyControllingObject = this });
            }
        }

        if (this.isCompanionAnActor && this.ControlledCompanion != null)
        {
            Brain companionBrain = this.ControlledCompanion.GetComponentInChildren<Brain>();
            if (companionBrain != null)
            {
                companionBrain.SendMsg<Brain.Messages.ResumeControl>(
                    new Brain.Messages.ResumeControl { ExternallyControllingObject = this });
            }
        }

        foreach (GameObject actor in this.actors)
        {
            if (actor != null)
            {
                Brain actorBrain = actor.GetComponentInChildren<Brain>();
                if (actorBrain != null)
                {
                    actorBrain.SendMsg<Brain.Messages.ResumeControl>(
                        new Brain.Messages.ResumeControl { ExternallyControllingObject = this });
                }
            }
        }
    }

    private IEnumerator RunCinematic()
    {
        this.timeRunning = 0f;
        // Playback counts down a copy. For each callback index, the remaining time stored in
        // eventTimers starts a timer with the same id here, and this loop advances it with frame
        // time.
        TimerSet playbackTimers = new TimerSet(this);
        for (int i = 0; i < this.eventCallbacks.Count; i++)
        {
            string timerId = i.ToString();
            playbackTimers.StartTimer(timerId, this.eventTimers.GetTimeRemaining(timerId));
        }

        // A negative duration keeps this condition true forever, so only EndCinematic stopping the
        // coroutine ends it. Example: with duration 4, the loop runs until timeRunning passes 4,
        // then breaks and calls EndCinematic.
        while (this.timeRunning < this.duration || (this.duration < 0))
        {
            playbackTimers.Update(Time.deltaTime);
            this.timeRunning += Time.deltaTime;

            // Checked before yielding, so the cinematic ends in the same frame that the time runs
            // out rather than one frame later.
            if (this.timeRunning > this.duration && this.duration >= 0)
            {
                break;
            }

            yield return null;
        }

        this.EndCinematic();
    }

    private void CreateCameraMarker()
    {
        // Create Camera Marker
        if (this.CameraMarker == null)
        {
            this.CameraMarker = new GameObject(this.name + "_CameraMarker");
            this.CameraMarker.transform.SetParent(this.transform, false);
        }
    }

    private void DestroyCameraMarker()
    {
        if (this.CameraMarker != null)
        {
            // Destroy only queues the removal, so the reference is cleared right away and a later
            // CreateCameraMarker builds a new marker.
            GameObject.Destroy(this.CameraMarker);
            this.CameraMarker = null;
        }
    }
    
    private void PlayEndCinematicSFX()
    {
        // The sound is optional; without one, nothing plays.
        if(this.endCinematicSFX != null)
        {
            SoundManager.Instance.PlaySound2D(this.endCinematicSFX);
        }
    }
}
