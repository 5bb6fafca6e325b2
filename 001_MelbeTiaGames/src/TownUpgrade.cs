using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// An upgrade that can be done for the town.
/// </summary>
[Serializable]
public class TownUpgrade
{
    public enum ID
    {
        MedicalBay,
        ItemShop,
        InventionRoom,
        Saloon,
        BioLab
    }

    [SerializeField]
    [MelbeTiaGames.Tools.BackingFieldTooltip]
    private ID id;

    [SerializeField]
    [MelbeTiaGames.Tools.BackingFieldTooltip]
    private GameObject[] objectsToInitiallyTurnOff;

    [SerializeField]
    [MelbeTiaGames.Tools.BackingFieldTooltip]
    private GameObject[] objectsToInitiallyTurnOn;

    [SerializeField]
    [MelbeTiaGames.Tools.BackingFieldTooltip]
    private List<Tier> upgradeTiers;

    // The number of upgrade tiers acquired.
    private int upgradeLevel;

    public ID TownUpgradeID
    {
        get
        {
            return this.id;
        }
    }

    public int UpgradeLevel
    {
        get
        {
            return this.upgradeLevel;
        }
    }

    public Tier NextTier
    {
        get
        {
            // Level N means N tiers have been bought, so the next tier sits at index N; at Count
            // the upgrade is maxed out and this returns null.
            if (this.UpgradeLevel < this.upgradeTiers.Count)
            {
                return this.upgradeTiers[this.UpgradeLevel];
            }

            return null;
        }
    }

    public CurrencyAmount CostForNextTier
    {
        get
        {
            if (!this.IsMaxedOut)
            {
                // Null also serves as the answer when there is no further tier to buy.
                return this.NextTier.Cost;
            }

            return null;
        }
    }

    private bool IsUnlocked
    {
        get
        {
            return IsUpgradeLevelUnlocked(this.upgradeLevel);
        }
    }

    public bool IsMaxedOut
    {
        get
        {
            return this.NextTier == null;
        }
    }

    /// <summary>
    /// Level 0 is locked; buying the first tier unlocks the upgrade.
    /// </summary>
    public static bool IsUpgradeLevelUnlocked(int upgradeLevel)
    {
        return upgradeLevel > 0;
    }

    /// <summary>
    /// Initializes the TownUpgrade to the specified level, including
    /// setting all appropriate objects active or not active.
    /// </summary>
    /// <param name="upgradeLevel">Upgrade level.</param>
    public void InitializeToLevel(int upgradeLevel)
    {
        // Initialize the objects
        if (this.objectsToInitiallyTurnOn != null)
        {
            // Starts from the base scene state and then applies tiers 1 through the level in
            // order, so higher tiers can override objects set by lower ones.
            foreach (var setActive in this.objectsToInitiallyTurnOn)
            {
                setActive.SetActive(true);
            }
        }

        if (this.objectsToInitiallyTurnOff != null)
        {
            foreach (var setOff in this.objectsToInitiallyTurnOff)
            {
                setOff.SetActive(false);
            }
        }

        // Now upgrade through the upgrade tiers until it is complete
        this.upgradeLevel = upgradeLevel;

        // Levels above the tier count are skipped inside HandleObjectActivationForLevel.
        for (int i = 1; i <= this.upgradeLevel; i++)
        {
            this.HandleObjectActivationForLevel(i);
        }
    }

    /// <summary>
    /// Unlocks the upgrade if it's locked, otherwise upgrades to the next tier.
    /// </summary>
    public void UnlockOrUpgrade()
    {
        // Only the level changes here; scene objects update when
        // RefreshObjectActivationForCurrentLevel is called, and there is no cap at the tier count.
        this.upgradeLevel++;
    }

    /// <summary>
    /// Refreshes the object activation for the upgrade level, setting objects
    /// active or inactive per the upgrade tier.
    /// </summary>
    public void RefreshObjectActivationForCurrentLevel()
    {
        this.HandleObjectActivationForLevel(this.upgradeLevel);
    }

    // Sets the upgraded objects active or inactive based on the given upgrade tier
    private void HandleObjectActivationForLevel(int upgradeLevel)
    {
        if (upgradeLevel <= 0 || this.upgradeTiers.Count < upgradeLevel)
        {
            // Early out if this level doesn't have anything to upgrade
            return;
        }

        // Level N uses tier index N - 1.
        var tier = this.upgradeTiers[upgradeLevel - 1];
        if (tier != null)
        {
            // Objects are turned on before others are turned off, so an object that appears in
            // both lists ends up inactive.
            foreach (var setUpgradedActive in tier.ObjectsToTurnOnWhenAcquired)
            {
                setUpgradedActive.SetActive(true);
            }

            foreach (var setUpgradedInactive in tier.ObjectsToTurnOffWhenAcquired)
            {
                setUpgradedInactive.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Upgrade tier, a step in the upgrade
    /// </summary>
    [Serializable]
    public class Tier
    {
        [SerializeField]
        [MelbeTiaGames.Tools.BackingFieldTooltip]
        private CurrencyAmount cost;

        [SerializeField]
        [MelbeTiaGames.Tools.BackingFieldTooltip]
        private GameObject[] objectsToTurnOffWhenAcquired;

        [SerializeField]
        [MelbeTiaGames.Tools.BackingFieldTooltip]
        private GameObject[] objectsToTurnOnWhenAcquired;

        public CurrencyAmount Cost
        {
            get
            {
                return this.cost;
            }
        }

        public GameObject[] ObjectsToTurnOffWhenAcquired
        {
            get
            {
                return this.objectsToTurnOffWhenAcquired;
            }
        }

        public GameObject[] ObjectsToTurnOnWhenAcquired
        {
            get
            {
                return this.objectsToTurnOnWhenAcquired;
            }
        }
    }
}
