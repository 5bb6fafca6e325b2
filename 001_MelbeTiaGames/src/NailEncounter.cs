/*
 * Succeeds when every listed switch is on, and records that in GenericProgression under
 * saveGameKey. If that saved flag is already set and the encounter has not succeeded, it
 * fast-forwards. Fast-forwarding runs onFastForward, silences the win fanfare, unlocks and opens
 * the controlled doors, and turns all switches on. The saved flag is checked at late
 * initialization and before every success check.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using MelbeTiaGames.Tools;
using BitStrap;

/// <summary>
/// A generic encounter for swtiching nails on to activate things.  A common
/// example would be:  turn on all nails to get access to the Point of Interest
/// that awaits the player.  We give them an item, can then go back to whatever
/// POI we made accessible.
/// </summary>
public class NailEncounter : Encounter
{
	[Header("Nail Encounter")]
	[Tooltip("Add a Save Game Key to have the game remember the state of the encounter")]
	[SerializeField]
	private SaveGameKey saveGameKey;

    [Tooltip("Additional events to perform alongside the known things like nails going back on")]
    [SerializeField]
    private UnityEvent onFastForward;

    [Tooltip("List of Nails within the encounter")]
    [SerializeField]
    private List<OnOffSwitch> nails = new List<OnOffSwitch>();

    [Tooltip("Chest to activate on success")]
    [SerializeField]
    private TreasureChest chest;

    protected override void Initialize()
    {
        base.Initialize();

        if (this.chest != null)
        {
            // The chest's GameObject is handed to the base class as RewardToActivate.
            this.RewardToActivate = this.chest.gameObject;
        }
    }

    protected override void LateInitialize()
    {
        base.LateInitialize();
        this.CheckForFastForward();
    }

	protected override bool CheckForSuccess()
	{
        // The IsSuccess guard inside CheckForFastForward stops fast-forwarding once the encounter
        // has succeeded.
        this.CheckForFastForward();
        return this.AreAllNailsOn();
	}

	protected override bool CheckForFailure()
	{
		return false;
	}

    protected override void OnSuccessEnter()
    {
        // Without a key, success is not remembered between sessions.
        if (this.saveGameKey != null)
        {
            ApplicationManager.Instance.CurrentSaveGameData.GenericProgression.SetBool(this.saveGameKey, true);
        }
    }

    private bool AreAllNailsOn()
    {
        // A null or empty list counts as all on, and null entries are skipped.
        if (this.nails == null || this.nails.Count == 0)
        {
            return true;
        }

        foreach (var nail in this.nails)
        {
            if (nail != null && !nail.IsOn)
            {
                return false;
            }
        }

        return true;
    }

    [Button]
    private void FindSwitches()
    {
        // Replaces the list with every active OnOffSwitch under the parent Room, so the encounter
        // must sit below a Room.
        Room parentRoom = this.gameObject.GetComponentInParent<Room>();
        this.nails = new List<OnOffSwitch>(parentRoom.gameObject.GetComponentsInChildren<OnOffSwitch>());
    }

    private void CheckForFastForward()
    {
        var saveData = ApplicationManager.Instance.CurrentSaveGameData;

        bool isPlayed = saveData.GenericProgression.GetBool(this.saveGameKey, false);
        if (isPlayed && !this.IsSuccess)
        {
            this.FastForwardEncounter();
        }
    }

    private void FastForwardEncounter()
    {
        this.onFastForward?.Invoke();

        // The win FX and sound all play and it looks bad.
        this.playWinFanafareSFX = false;

        if (this.DoorsToControl != null)
        {
            foreach (var door in this.DoorsToControl)
            {
                // Only locked doors get Unlock; every door then opens immediately.
                if (door.IsLocked)
                {
                    door.SendMsg(new Door.Messages.Unlock());
                }

                door.SendMsg(new Door.Messages.OpenImmediately());
            }
        }

        foreach (var nail in this.nails)
        {
            if (nail == null)
            {
                continue;
            }

            // StartsOn is set together with TurnOn, so the switch's starting state agrees with its
            // current one.
            nail.StartsOn = true;
            nail.SendMsg(new OnOffSwitch.Messages.TurnOn());
        }
    }
}
