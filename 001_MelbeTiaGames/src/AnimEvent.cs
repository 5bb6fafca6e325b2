using UnityEngine;

/// <summary>
/// Data asset for something an <see cref="Anim"/> does to the WorldObject playing it: when it
/// starts or stops playing, or at a time into each loop.
/// </summary>
public abstract class AnimEvent : ScriptableObject
{
    [SerializeField]
    [Tooltip("Seconds into the animation at which a timed event runs.")]
    private float time;

    /// <summary>
    /// Gets the seconds into the animation at which a timed event runs.
    /// </summary>
    public float Time
    {
        get { return this.time; }
    }

    /// <summary>
    /// Does the event's work on the object playing the animation.
    /// </summary>
    public abstract void Execute(WorldObject worldObject);
}
