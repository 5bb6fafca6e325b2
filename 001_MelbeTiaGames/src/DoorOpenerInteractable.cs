using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using MelbeTiaGames.Tools;

/// <summary>
/// Represents a door that the Hero can interact with to unlock or open it.
/// </summary>
[RequireComponent(typeof(Door))]
[RequireComponent(typeof(Portal))]
public class DoorOpenerInteractable : Interactable
{    
    private Door door;

    private List<DungeonKey> keysGiven = new List<DungeonKey>();

    /// <summary>
    /// Gets the door for the dungeon door component on the component .
    /// </summary>
    /// <value>The dungeon door.</value>
    public Door Door
    {        
        get
        {
            if (this.door == null)
            {
                this.door = this.GetComponent<Door>();
            }

            return this.door;
        }
    }

    protected override bool IsInstantUse
    {
        get { return true; }
    }
    
    protected List<DungeonKey> KeysGiven
    {
        get { return this.keysGiven; }
    }

    public override bool IsUsable()
    {
        // Once the door is open, there is nothing left to unlock.
        return !this.Door.IsOpen;
    }

    public override bool IsUserEligible(InteractableUser user)
    {
        // Don't allow any user in if they don't pass the base requirement
        if (!base.IsUserEligible(user))
        {
            return false;
        }

        // If the door requires keys, don't accept any characters that don't have keys
        return this.CanUserUnlockOrOpenDoor(user);
    }
    
    protected override void LateInitialize()
    {
        base.LateInitialize();
    }

    protected override void OnEnterUseInteractable()
    {
        base.OnEnterUseInteractable();
        this.ConsumeKeyFromUserInventory();
        this.UnlockDoorIfAble();
    }

    /// <summary>
    /// Determines whether the door is missing keys that it needs to open it.
    /// </summary>
    /// <returns><c>true</c> if the door is missing keys; otherwise, <c>false</c>.</returns>
    protected bool IsDoorMissingKeys()
    {
        // Counts required keys not yet handed in; keys are kept between uses, so several users can
        // each hand in a key.
        int remainingKeys = this.Door.RequiredKeys.Where(k => this.KeysGiven.Contains(k) == false).Count();
        return remainingKeys > 0;
    }

    protected virtual void UnlockOrOpenDoor()
    {
        if (this.Door.IsLocked)
        {
            this.Door.SendMsg(new Door.Messages.Unlock());
        }
        else
        {
            this.Door.SendMsg(new Door.Messages.Open());
        }
    }

    /// <summary>
    /// Determines whether the given user has the needed keys to open this door.
    /// </summary>
    /// <returns><c>true</c> if the user can unlock or open door; otherwise, <c>false</c>.</returns>
    /// <param name="user">User to check.</param>
    private bool CanUserUnlockOrOpenDoor(InteractableUser user)
    {
        if (!this.Door.IsLocked)
        {
            // The user can open the door if it's not locked
            return true;
        }

        // A door locked some other way than with keys is never opened here.
        if (!this.Door.IsLockedWithKeys)
        {
            // You can never unlock a door if it's not using a key.
            return false;
        }

        Inventory userInventory = user.GetComponent<InventoryUser>().Inventory;
        // Eligible if the user holds at least one key that is required and not yet given.
        int remainingKeyCount = this.Door
            .RequiredKeys
            .Where(k => this.KeysGiven.Contains(k) == false)
            .Where(k => userInventory.DungeonKeys.Contains(k))
            .Count();

        return remainingKeyCount > 0;
    }

    private void ConsumeKeyFromUserInventory()
    {
        if (!this.Door.IsLockedWithKeys)
        {
            return;
        }

        Inventory userInventory = this.CurrentUser.GetComponent<InventoryUser>().Inventory;

        // First() throws if the user holds none of the needed keys; the eligibility check is what
        // prevents that.
        DungeonKey key = this.Door
            .RequiredKeys
            .Where(k => this.KeysGiven.Contains(k) == false)
            .Where(k => userInventory.DungeonKeys.Contains(k))
            .First();

        // Removed from the inventory and recorded on the door, so each key is used only once.
        userInventory.RemoveDungeonKey(key);
        this.KeysGiven.Add(key);
    }

    /// <summary>
    /// Unlocks the door if it's able to be unlocked.
    /// </summary>
    private void UnlockDoorIfAble()
    {
        // The door unlocks or opens only once every required key has been given.
        if (!this.IsDoorMissingKeys())
        {
            this.UnlockOrOpenDoor();
        }
    }

    #region StateMachine
    protected class DoorOpenerInteractableStateMachine : Interactable.InteractableStateMachine
    {
        protected class AwaitingUsers : Interactable.InteractableStateMachine.AwaitingUsers
        {

            private static void Handle(Instance instance, Interactable.Messages.StartUsing msg)
            {
                DoorOpenerInteractable c2d = (DoorOpenerInteractable)instance.User;
                // Start requests from users who could not unlock or open the door are dropped.
                if (!c2d.CanUserUnlockOrOpenDoor(msg.RequestingUser))
                {
                    return;
                }

                StateNextHandler(instance, ref msg);
            }
        }
    }
    #endregion
}
