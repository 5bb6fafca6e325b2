/*
 * Holds the read-only data for one animation, set in the inspector: the animator state, the
 * looping flag, the clips, an optional motion curve with two flags for how it applies, and three
 * event lists split by when they run. Nothing here plays the animation or runs events; callers
 * read these getters and decide the timing.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Data asset for one animation of an <see cref="AnimTemplate"/>: the animator state it plays, its
/// clips, an optional motion curve that moves the object, and its events.
/// </summary>
public class Anim : ScriptableObject
{
    [SerializeField]
    [Tooltip("Name of the animator state that plays this animation.")]
    private string animatorState;

    [SerializeField]
    private bool isLooping;

    /// <summary>
    /// Slots may be left empty in the inspector; there is no getter for this list, so callers read
    /// it through GetAllAnimationClips, which drops the empty slots.
    /// </summary>
    [SerializeField]
    [Tooltip("The clips of the animation, e.g. one per facing direction.")]
    private List<AnimationClip> animationClips = new List<AnimationClip>();

    [SerializeField]
    [Tooltip("Optional curve moving the object while the animation plays.")]
    private Curve motionCurve;

    [SerializeField]
    [Tooltip("Whether the motion curve overrides the object's own movement.")]
    private bool isMotionForced;

    [SerializeField]
    [Tooltip("Whether the motion curve ignores the controller's acceleration.")]
    private bool isAccelerationIgnored;

    [SerializeField]
    [Tooltip("Events run at their time into each loop.")]
    private List<AnimEvent> timedEvents = new List<AnimEvent>();

    [SerializeField]
    [Tooltip("Events run when the animation starts playing.")]
    private List<AnimEvent> playedEvents = new List<AnimEvent>();

    [SerializeField]
    [Tooltip("Events run when the animation stops playing.")]
    private List<AnimEvent> stoppedEvents = new List<AnimEvent>();

    public string AnimatorState { get { return this.animatorState; } }

    public bool IsLooping { get { return this.isLooping; } }

    public Curve MotionCurve { get { return this.motionCurve; } }

    public bool IsMotionForced { get { return this.isMotionForced; } }

    public bool IsAccelerationIgnored { get { return this.isAccelerationIgnored; } }

    /// <summary>
    /// Returns the stored list itself, not a copy, so adding to it at runtime changes the data for
    /// everything that uses this asset.
    /// </summary>
    public List<AnimEvent> TimedEvents { get { return this.timedEvents; } }

    public List<AnimEvent> PlayedEvents { get { return this.playedEvents; } }

    public List<AnimEvent> StoppedEvents { get { return this.stoppedEvents; } }

    /// <summary>
    /// Gets the clips that are set, leaving out empty slots.
    /// </summary>
    public AnimationClip[] GetAllAnimationClips()
    {
        // FindAll builds a new list, so the array is a fresh copy. For example, slots [A, empty,
        // B] give [A, B], and all-empty slots give an empty array, not null.
        return this.animationClips.FindAll(clip => clip != null).ToArray();
    }
}
