/*
 * Keeps one Inventory registered with this component as a notification listener, so that
 * inventory's notifications arrive through SendMsg, which subclasses override. Swapping
 * inventories unregisters from the old one before registering with the new one.
 */
using MelbeTiaGames.StateMachine;
using MelbeTiaGames.Tools;
using UnityEngine;

public class InventoryUser : RBMonoBehaviour, IMessageReceiver
{
    [Header("Inventory User")]
    [SerializeField]
    [MelbeTiaGames.Tools.BackingFieldTooltip]
    private Inventory cachedInventory;

    public Inventory Inventory
    {
        get
        {
            return this.cachedInventory;
        }

        set
        {
            // Setting the same inventory removes and re-adds the listener; setting null only
            // detaches.
            this.UntrackInventory();
            this.TrackInventory(value);
        }
    }

    public virtual void SendMsg<T>(T msg) where T : struct
    {
    }

    protected override void Initialize()
    {
        base.Initialize();

        // The cached field is cleared before tracking so the serialized inventory gets the listener.
        Inventory inventory = this.cachedInventory;
        this.cachedInventory = null;
        this.TrackInventory(inventory);
    }

    private void TrackInventory(Inventory inventory)
    {
        // The inequality check prevents adding the listener twice. It does not untrack the
        // previous inventory, so callers clear the field first.
        if (this.cachedInventory != inventory)
        {
            this.cachedInventory = inventory;
            this.cachedInventory.NotificationListeners.AddListener(this);
        }
    }

    private void UntrackInventory()
    {
        if (this.cachedInventory != null)
        {
            this.cachedInventory.NotificationListeners.RemoveListener(this);
            this.cachedInventory = null;
        }
    }
}
