/*
 * Holds an ability's energy costs: a base cost, a sustained cost and a tick interval for it, with
 * checks for whether any cost is positive.
 */
using System;
using UnityEngine;

/// <summary>
/// Pair of different energy costs for using a given ability
/// </summary>
[Serializable]
public class EnergyCost
{
    [SerializeField]
    [Tooltip("")]
    private int baseCost;

    [SerializeField]
    [Tooltip("")]
    private int sustainedCost;

    [SerializeField]
    [Tooltip("")]
    private float sustainedCostTickInterval;

    /// <summary>
    /// Only the base cost is set; the sustained cost and interval stay 0, so HasSustainedCost is
    /// false.
    /// </summary>
    public EnergyCost(int baseCost)
    {
        this.baseCost = baseCost;
    }

    public int BaseCost
    {
        get { return this.baseCost; }
    }

    public int SustainedCost
    {
        get { return this.sustainedCost; }
    }

    public float SustainedCostTickInterval
    {
        get { return this.sustainedCostTickInterval; }
    }

    public bool HasAnyCost
    {
        // Zero and negative values both count as no cost.
        get { return this.baseCost > 0 || this.sustainedCost > 0; }
    }

    public bool HasSustainedCost
    {
        get { return this.sustainedCost > 0; }
    }
}
