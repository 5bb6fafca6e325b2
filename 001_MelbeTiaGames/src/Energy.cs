/*
 * Holds a clamped current and maximum energy amount and notifies registered listeners when it
 * changes. Consume and gain calls ignore negative amounts and do nothing when energy is already at
 * the matching bound. Otherwise each call sends one notification: depleted or full when the change
 * reaches the bound, else consumed or gained.
 */
using System;
using UnityEngine;

[Serializable]
public partial class Energy : INotificationSender
{
    /// <summary>
    /// Starts full: the current amount equals the maximum.
    /// </summary>
    public Energy(int maxEnergy) : this(maxEnergy, maxEnergy)
    {
    }

    public Energy(int maxEnergy, int currentEnergy)
    {
        this.energyPoints = new ClampedValue(currentEnergy, maxEnergy);
        this.notificationListeners = new NotificationListeners();
    }

    public NotificationListeners NotificationListeners
    {
        get
        {
            // Created on first access when null, so callers never receive null from this property.
            if (this.notificationListeners == null)
            {
                this.notificationListeners = new NotificationListeners();
            }

            return this.notificationListeners;
        }
    }

    public int CurrentEnergy
    {
        get
        {
            return this.energyPoints.Current;
        }
    }

    public int MaxEnergy
    {
        get
        {
            return this.energyPoints.Max;
        }
        set
        {
            this.energyPoints.Max = value;
        }
    }

    public bool IsFull
    {
        get { return this.energyPoints.IsFull; }
    }

    public bool IsEmpty
    {
        get { return this.energyPoints.IsEmpty; }
    }

    public float CurrentEnergyPercentage
    {
        get { return this.energyPoints.CurrentPercentage; }
    }

    public Energy.CheatFlags Cheats
    {
        get { return this.cheats; }
        set { this.cheats = value; }
    }

    /// <summary>
    /// Tracks the energy points instance in the inspector.
    /// </summary>
    /// <param name="energyPoints">Energy points.</param>
    public void TrackEnergyPoints(ClampedValue energyPoints)
    {
        // Replaces the backing value outright; listeners and cheat flags stay as they are, and no
        // notification is sent.
        this.energyPoints = energyPoints;
    }

    public void ConsumeEnergy(int amount)
    {
        // Negative amounts are ignored rather than treated as a gain; zero passes through.
        if (amount < 0)
        {
            return;
        }

        if (this.Cheats.InfiniteEnergy)
        {
            return;
        }

        // Once energy is empty, further calls do nothing, so EnergyDepleted is not sent again
        // until energy has been gained.
        if (!energyPoints.IsEmpty)
        {
            energyPoints.Current -= amount;

            // An amount of 0 on a non-empty pool still sends EnergyConsumed, because only the
            // state after the change is checked.
            if (energyPoints.IsEmpty)
            {
                this.NotificationListeners.SendMessageToAll(new Notify.EnergyDepleted());
            }
            else
            {
                this.NotificationListeners.SendMessageToAll(new Notify.EnergyConsumed());
            }
        }
    }
    public void GainEnergy(int amount)
    {
        if (amount < 0)
        {
            return;
        }

        // Unlike ConsumeEnergy, gaining ignores the cheat flags. A full pool takes no gain and
        // sends nothing.
        if (!energyPoints.IsFull)
        {
            energyPoints.Current += amount;

            if (energyPoints.IsFull)
            {
                this.NotificationListeners.SendMessageToAll(new Notify.EnergyFull());
            }
            else
            {
                this.NotificationListeners.SendMessageToAll(new Notify.EnergyGained());
            }
        }
    }

    [SerializeField]
    private ClampedValue energyPoints;

    [SerializeField]
    [Tooltip("Cheats are used for debugging.")]
    private Energy.CheatFlags cheats;

    private NotificationListeners notificationListeners;

    [Serializable]
    public struct CheatFlags
    {
        [Tooltip("Prevents energy from being consumed. No notifications will be sent.")]
        public bool InfiniteEnergy;
    }
}
