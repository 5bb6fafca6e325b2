using System;
using UnityEngine;

/// <summary>
/// An upgrade of the RC blimp gadget: adjustments to the blimp's movement and nitros, and
/// optionally a harder impact.
/// </summary>
public class RCBlimpUpgrade : ItemUpgrade
{
    [Header("RC Blimp Upgrade")]
    [SerializeField]
    private Adjustment speedAdjustment;

    [SerializeField]
    private Adjustment accelerationAdjustment;

    [SerializeField]
    private Adjustment turnDampingAdjustment;

    [SerializeField]
    private Adjustment numNitrosAdjustment;

    [SerializeField]
    private Adjustment nitroBoostAdjustment;

    [SerializeField]
    [Tooltip("Whether the blimp hits harder with this upgrade.")]
    private bool hasHighImpact;

    /// <summary>
    /// Gets the change to the blimp's move speed.
    /// </summary>
    public Adjustment SpeedAdjustment
    {
        get { return this.speedAdjustment; }
    }

    /// <summary>
    /// Gets the change to the blimp's acceleration.
    /// </summary>
    public Adjustment AccelerationAdjustment
    {
        get { return this.accelerationAdjustment; }
    }

    /// <summary>
    /// Gets the change to how slowly the blimp turns.
    /// </summary>
    public Adjustment TurnDampingAdjustment
    {
        get { return this.turnDampingAdjustment; }
    }

    /// <summary>
    /// Gets the change to the number of nitros.
    /// </summary>
    public Adjustment NumNitrosAdjustment
    {
        get { return this.numNitrosAdjustment; }
    }

    /// <summary>
    /// Gets the change to the speed a nitro adds.
    /// </summary>
    public Adjustment NitroBoostAdjustment
    {
        get { return this.nitroBoostAdjustment; }
    }

    /// <summary>
    /// Gets whether the blimp hits harder with this upgrade.
    /// </summary>
    public bool HasHighImpact
    {
        get { return this.hasHighImpact; }
    }

    /// <summary>
    /// How an <see cref="Adjustment"/> changes a value.
    /// </summary>
    public enum AdjustMode
    {
        None,
        AddValue,
        AddPercentage,
        Scale,
        Replace
    }

    /// <summary>
    /// A change to one of the blimp's values. With mode None the value is left as it is.
    /// </summary>
    [Serializable]
    public struct Adjustment
    {
        [SerializeField]
        private AdjustMode mode;

        [SerializeField]
        private float value;

        /// <summary>
        /// Applies the change to <paramref name="currentValue"/>; percentages are of
        /// <paramref name="baseValue"/>, the value before any upgrade.
        /// </summary>
        public float ApplyStatToValue(float baseValue, float currentValue)
        {
            switch (this.mode)
            {
                case AdjustMode.AddValue:
                    return currentValue + this.value;
                case AdjustMode.AddPercentage:
                    return currentValue + (baseValue * this.value);
                case AdjustMode.Scale:
                    return currentValue * this.value;
                case AdjustMode.Replace:
                    return this.value;
                default:
                    return currentValue;
            }
        }
    }
}
