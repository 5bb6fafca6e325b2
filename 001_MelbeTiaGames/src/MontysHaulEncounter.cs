/*
 * Runs a pick-a-chest game. Late initialization hooks every chest's interaction, turns off both
 * the pick talk interactables and the chests, and hides the jackpot loot in one chest. Entering
 * InProgress enables the pickers and counts a play. SetFirstChestSelected then turns the pickers
 * off and the chests on, and OpenAnUnpickedEmptyChest can reveal one empty chest that was not
 * picked. Every chest interaction recomputes the pick status. That status gives success when an
 * open chest holds the jackpot, or failure when chests were opened with no jackpot. Leaving
 * InProgress marks the run as played and disables the chests.
 */
using System.Collections.Generic;
using UnityEngine;
using MelbeTiaGames.Tools;

/// <summary>
/// Montys Haul Encounter, played with the Pick One minigame.
/// </summary>
public class MontysHaulEncounter : Encounter
{
    [Header("Monty's Haul Encounter")]
    [SerializeField]
    [Tooltip("")]
    private SaveGameKey gameInProgressKey;

    [SerializeField]
    [Tooltip("")]
    private SaveGameKey playedThisRunKey;

    [SerializeField]
    [Tooltip("")]
    private SaveGameKey totalNumTimesPlayedKey;

    [SerializeField]
    [Tooltip("")]
    private List<TalkInteractable> chestPicksToControl;

    [SerializeField]
    [Tooltip("")]
    private List<TreasureChest> chestsToControl;

    [NotNull]
    [SerializeField]
    [Tooltip("The Loot to award for the PickOne game's jackpot.")]
    private LootInfo pickOneJackpotLoot;

    /// <summary>
    /// Written only in HandleChestOpenedByPlayer; CheckForSuccess and CheckForFailure just read it.
    /// </summary>
    private ChestPickStatus chestPickStatus = ChestPickStatus.Unopened;

    private TreasureChest firstChestSelected;

    /// <summary>
    /// Limits the reveal to once per encounter instance.
    /// </summary>
    private bool alreadyRevealedAGoat = false;

    public void SetFirstChestSelected(int selectedIndex)
    {
        // selectedIndex must be a valid index into chestsToControl.
        this.firstChestSelected = this.chestsToControl[selectedIndex];
        this.SetAllChestPickersEnabled(false);
        this.SetAllChestInteractEnabled(true);
    }

    public void OpenAnUnpickedEmptyChest()
    {
        if (this.alreadyRevealedAGoat)
        {
            return;
        }

        this.alreadyRevealedAGoat = true;
        
        // Shuffling a copy picks a random empty chest each time instead of the first in list
        // order, and leaves chestsToControl's order untouched.
        var chestsToPickFrom = new List<TreasureChest>(this.chestsToControl);
        chestsToPickFrom.Shuffle();
        for (int i = 0; i < chestsToPickFrom.Count; i++)
        {
            var chestToCheck = chestsToPickFrom[i];
            // An empty chest is one whose Loot is null. If every unpicked chest holds loot,
            // nothing is opened.
            if (chestToCheck.Loot == null && chestToCheck != this.firstChestSelected)
            {
                chestToCheck.SendMsg(new TreasureChest.Messages.Open());
                return;
            }
        }
    }

    protected override void OnLateInitialize()
    {
        base.OnLateInitialize();
        foreach (var chest in this.chestsToControl)
        {
            // Every chest interaction re-evaluates the status through HandleChestOpenedByPlayer.
            chest.GetComponent<Interactable>().InteractUseBegun.AddListener(this.HandleChestOpenedByPlayer);
        }

        this.SetAllChestPickersEnabled(false);
        this.SetAllChestInteractEnabled(false);

        this.RandomlyAssignAllChestLoots();
    }

    protected override bool CheckForSuccess()
    {
        return this.chestPickStatus == ChestPickStatus.OpenedWinningChest;
    }

    protected override bool CheckForFailure()
    {
        return this.chestPickStatus == ChestPickStatus.OpenedLosingChest;
    }

    protected override void OnInProgressEnter()
    {
        this.SetAllChestPickersEnabled(true);

        SetSaveGameTempBool(this.gameInProgressKey, true);

        // Increment the number of times this game has been played ever
        SaveGameData saveData = ApplicationManager.Instance.CurrentSaveGameData;
        // Kept in GenericProgression rather than the temp store, so it persists across runs. A
        // missing key reads 0, so the first play stores 1.
        int currentPlaythroughCount = saveData.GenericProgression.GetInt(this.totalNumTimesPlayedKey, 0);
        saveData.GenericProgression.SetInt(this.totalNumTimesPlayedKey, currentPlaythroughCount + 1);
    }

    protected override void OnInProgressExit()
    {
        // Both temp flags are written before the chests are disabled.
        SetSaveGameTempBool(this.playedThisRunKey, true);
        SetSaveGameTempBool(this.gameInProgressKey, false);
        this.SetAllChestInteractEnabled(false);
    }

    private static void SetSaveGameTempBool(SaveGameKey key, bool value)
    {
        ApplicationManager.Instance.CurrentSaveGameData.TempNPCTalkProgression.SetBool(key, value);
    }

    private void HandleChestOpenedByPlayer()
    {
        this.chestPickStatus = this.GetChestPickStatus();
        ((MinigameLevelManager)LevelManager.Instance).StartMontysHaulMusic();
    }

    private ChestPickStatus GetChestPickStatus()
    {
        bool foundAnyChestOpened = false;
        for (int i = 0; i < this.chestsToControl.Count; i++)
        {
            var chest = this.chestsToControl[i];
            // The OR keeps foundAnyChestOpened true once any chest is open, while the jackpot test
            // returns at the first open chest holding pickOneJackpotLoot. For example, if chests 0
            // and 1 are open and the jackpot is in chest 2, the result is OpenedLosingChest.
            foundAnyChestOpened |= chest.IsOpen;
            if (chest.IsOpen && chest.Loot == this.pickOneJackpotLoot)
            {
                return ChestPickStatus.OpenedWinningChest;
            }
        }

        if (!foundAnyChestOpened)
        {
            return ChestPickStatus.Unopened;
        }

        // If the player opened chests and found no jackpots, that means they opened a losing chest
        return ChestPickStatus.OpenedLosingChest;
    }

    private void SetAllChestPickersEnabled(bool isEnabled)
    {
        foreach (var chestPicker in this.chestPicksToControl)
        {
            chestPicker.GetComponent<Interactable>().SetInteractTriggerEnabled(isEnabled);
        }
    }

    private void SetAllChestInteractEnabled(bool isEnabled)
    {
        foreach (var chest in this.chestsToControl)
        {
            chest.GetComponent<Interactable>().SetInteractTriggerEnabled(isEnabled);
        }
    }

    private void RandomlyAssignAllChestLoots()
    {
        // Clear current loots
        for (int i = 0; i < this.chestsToControl.Count; i++)
        {
            // Every chest is emptied first, so only the chosen one ends up with loot.
            if (this.chestsToControl[i].Loot != null)
            {
                this.chestsToControl[i].Loot = null;
            }
        }

        // Pick our winning chest at random
        var jackpotChestIndex = Random.Range(0, this.chestPicksToControl.Count);
        this.chestsToControl[jackpotChestIndex].Loot = this.pickOneJackpotLoot;
    }

    private enum ChestPickStatus
    {
        Unopened,
        OpenedLosingChest,
        OpenedWinningChest
    }
}
