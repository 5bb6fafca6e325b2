using UnityEngine;

/// <summary>
/// Task to stand and look around for a while, turning to a new direction every so often.
/// </summary>
public class TaskLookAround : Task
{
    private const float MinFaceTime = 0.5f;
    private const float MaxFaceTime = 1.5f;

    public TaskLookAround(float totalDuration)
    {
        this.TotalDuration = totalDuration;
    }

    /// <summary>
    /// Gets the seconds the task lasts.
    /// </summary>
    public float TotalDuration { get; private set; }

    /// <summary>
    /// Gets a random number of seconds to keep the next facing.
    /// </summary>
    public float GetNewFaceTime()
    {
        return Random.Range(MinFaceTime, MaxFaceTime);
    }
}
