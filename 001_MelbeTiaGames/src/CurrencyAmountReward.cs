using UnityEngine;

/// <summary>
/// A reward that gives a set amount of a currency at once.
/// </summary>
public class CurrencyAmountReward : Reward
{
    [Header("Currency Amount Reward")]
    [SerializeField]
    [Tooltip("The currency and amount given.")]
    private CurrencyAmount currencyAmount;

    /// <summary>
    /// Gets the currency and amount given.
    /// </summary>
    public CurrencyAmount CurrencyAmount
    {
        get { return this.currencyAmount; }
    }
}
