using System;
using UnityEngine;

/// <summary>
/// An amount of one currency: a price, a pickup's value or the holding in an inventory.
/// </summary>
[Serializable]
public class CurrencyAmount
{
    [SerializeField]
    [Tooltip("The currency counted.")]
    private Currency currency;

    [SerializeField]
    [Tooltip("How much of it.")]
    private int amount;

    /// <summary>
    /// Creates an amount of <paramref name="currency"/>.
    /// </summary>
    public CurrencyAmount(Currency currency, int amount)
    {
        this.currency = currency;
        this.amount = amount;
    }

    private CurrencyAmount()
    {
    }

    /// <summary>
    /// Gets the currency counted.
    /// </summary>
    public Currency Currency
    {
        get { return this.currency; }
    }

    /// <summary>
    /// Gets or sets how much of the currency this is.
    /// </summary>
    public int Amount
    {
        get { return this.amount; }
        set { this.amount = value; }
    }

    /// <summary>
    /// The amount and the currency's name, e.g. "50 Scrap".
    /// </summary>
    public override string ToString()
    {
        return string.Format("{0} {1}", this.amount, this.currency != null ? this.currency.name : "(no currency)");
    }
}
