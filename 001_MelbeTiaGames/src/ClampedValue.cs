using System;
using UnityEngine;

/// <summary>
/// A whole amount kept between 0 and a maximum, such as health or energy points.
/// </summary>
[Serializable]
public class ClampedValue
{
    [SerializeField]
    private int current;

    [SerializeField]
    private int max;

    public ClampedValue(int current, int max)
    {
        this.max = max;
        this.Current = current;
    }

    /// <summary>
    /// Gets or sets the amount, clamped to [0, <see cref="Max"/>].
    /// </summary>
    public int Current
    {
        get { return this.current; }
        set { this.current = Mathf.Clamp(value, 0, this.max); }
    }

    /// <summary>
    /// Gets or sets the maximum; lowering it lowers <see cref="Current"/> with it.
    /// </summary>
    public int Max
    {
        get
        {
            return this.max;
        }

        set
        {
            this.max = Mathf.Max(value, 0);
            this.Current = this.current;
        }
    }

    public bool IsEmpty
    {
        get { return this.current <= 0; }
    }

    public bool IsFull
    {
        get { return this.current >= this.max; }
    }

    /// <summary>
    /// Gets <see cref="Current"/> as a fraction of <see cref="Max"/>, 0 when the maximum is 0.
    /// </summary>
    public float CurrentPercentage
    {
        get { return this.max > 0 ? (float)this.current / this.max : 0f; }
    }
}
