using System.Collections.Generic;
using UnityEngine;
using MelbeTiaGames.Tools;

/// <summary>
/// This is a somewhat irrelevant class that, at the moment, doesn't do much more than 
/// make change so when we wnat to drop _x_ scrap, we are able to drop the appropriate pickups.
/// </summary>
public class LootBanker : Singleton<LootBanker>
{
    [SerializeField]
    private List<CurrencyPickupInfo> currenciesBigToSmall;

    /// <summary>
    /// Greedy change making; the list must be sorted largest first. Amounts 10 and 1 with 23 give
    /// two 10s and three 1s. Any remainder smaller than the smallest currency is dropped, and a
    /// currency amount of 0 divides by zero.
    /// </summary>
    public List<CurrencyPickupInfo> MakeChange(int amount)
    {
        List<CurrencyPickupInfo> changePickups = new List<CurrencyPickupInfo>();

        int dosh = amount;
        foreach (var currency in this.currenciesBigToSmall)
        {
            int neededAmountOfCurrency = Mathf.FloorToInt((float)dosh / (float)currency.CurrencyAmount.Amount);
            for (int i = 0; i < neededAmountOfCurrency; ++i)
            {
                changePickups.Add(currency);
            }

            dosh -= (neededAmountOfCurrency * currency.CurrencyAmount.Amount);
        }

        return changePickups;
    }
}
