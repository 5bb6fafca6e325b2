using System.Collections.Generic;

/// <summary>
/// Stopwatches keyed by ID, advanced by the owner's <see cref="Update"/>: setting an entry
/// (usually to 0 when its event happens) starts it counting from that value, and reading it gives
/// the seconds of updates since. An entry never set counts from the creation of the set.
/// </summary>
public class TimeSinceSet
{
    /// <summary>
    /// For each set entry, the total elapsed time at which it read 0.
    /// </summary>
    private readonly Dictionary<string, double> zeroTimes = new Dictionary<string, double>();

    private double elapsed;

    public float this[string id]
    {
        get
        {
            double zeroTime;
            this.zeroTimes.TryGetValue(id, out zeroTime);
            return (float)(this.elapsed - zeroTime);
        }

        set
        {
            this.zeroTimes[id] = this.elapsed - value;
        }
    }

    /// <summary>
    /// Advances every entry by <paramref name="deltaTime"/> seconds.
    /// </summary>
    public void Update(float deltaTime)
    {
        this.elapsed += deltaTime;
    }
}
