/*
 * Plays a fixed four-second entrance. The hero walks toward a node at half throttle, stops at 1.5
 * seconds and faces left, and the door opens at 1.7 seconds. A rumble at the hero's position then
 * runs from 2 to 3.5 seconds before the playback ends itself.
 */
using UnityEngine;
using UnityEngine.Events;

public class DigsiteEntranceCinematic : CinematicManager
{
    [Header("Digsite Entrance Cinematic")]
    [NotNull]
    [SerializeField]
    private Node walkNode;

    [NotNull]
    [SerializeField]
    private Door doorToOpen;
    
    [NotNull]
    [SerializeField]
    private RumbleInfo doorRumble;
    
    /// <summary>
    /// Set by DoRumble at 2 seconds and destroyed by StopRumble at 3.5, so StopRumble relies on
    /// DoRumble having run first.
    /// </summary>
    private RumbleSource spawnedRumble;

    protected override void SetupCinematicTimeline()
    {
        this.SetDuration(4f);

        this.AddCinematicEvent(1.5f, this.StopHeroWalking);
        this.AddCinematicEvent(1.5f, this.FaceTowardsDoor);
        this.AddCinematicEvent(1.7f, this.OpenDoor);
        this.AddCinematicEvent(2f, this.DoRumble);
        this.AddCinematicEvent(3.5f, this.StopRumble);
    }

    protected override void OnCinematicStarted()
    {
        base.OnCinematicStarted();

        this.WalkHeroToWalkPoint();
    }

    private void WalkHeroToWalkPoint()
    {
        // The direction is set once at the start and is not steered, so the hero heads in a
        // straight line until StopHeroWalking.
        Vector3 vectorToNode = (this.walkNode.TopDownPosition - this.ControlledHero.Root.TopDownPosition).WorldSpaceVector;
        this.ControlledHero.WantsTo.MoveDirection = vectorToNode.normalized;
        this.ControlledHero.WantsTo.FaceDirection = this.ControlledHero.WantsTo.MoveDirection;
        this.ControlledHero.WantsTo.MoveThrottle = 0.5f;
    }

    void StopHeroWalking()
    {
        this.ControlledHero.WantsTo.MoveThrottle = 0f;
    }
    void FaceTowardsDoor()
    {
        this.ControlledHero.WantsTo.FaceDirection = Vector2.left;
    }

    private void OpenDoor()
    {
        // A locked door is unlocked before it is opened.
        if (this.doorToOpen.IsLocked)
        {
            this.doorToOpen.SendMsg(new Door.Messages.Unlock { });
            this.doorToOpen.SendMsg(new Door.Messages.Open { });
        }
        else
        {
            this.doorToOpen.SendMsg(new Door.Messages.Open { });
        }
    }
    
    private void DoRumble()
    {
        this.spawnedRumble = RumbleManager.Instance.StartRumble(
            this.ControlledHero.transform.position,
            this.doorRumble);
    }
    
    private void StopRumble()
    {
        // Destroying the spawned rumble's GameObject is what ends the shake.
        Object.Destroy(this.spawnedRumble.gameObject);
    }
}
