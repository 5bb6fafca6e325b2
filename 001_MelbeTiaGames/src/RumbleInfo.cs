using UnityEngine;

/// <summary>
/// A rumble effect: what it does, how long it lasts and how far it is felt from its source.
/// </summary>
public class RumbleInfo : ScriptableObject
{
    [SerializeField]
    private Rumble rumbleSettings = new Rumble();

    [SerializeField, Tooltip("Seconds the rumble lasts; 0 or less lasts until its source is destroyed.")]
    private float duration = 0.5f;

    [SerializeField, Tooltip("Distance from the source at which the rumble fades out; 0 or less is felt everywhere.")]
    private float radius;

    /// <summary>
    /// What the rumble does at full strength.
    /// </summary>
    public Rumble RumbleSettings
    {
        get { return this.rumbleSettings; }
        set { this.rumbleSettings = value; }
    }

    /// <summary>
    /// Seconds the rumble lasts; 0 or less lasts until its source is destroyed.
    /// </summary>
    public float Duration
    {
        get { return this.duration; }
    }

    /// <summary>
    /// The strength (0 to 1) of the rumble at <paramref name="distance"/> from its source.
    /// </summary>
    public float GetStrengthAtDistance(float distance)
    {
        return this.radius <= 0f ? 1f : Mathf.Clamp01(1f - (distance / this.radius));
    }
}
