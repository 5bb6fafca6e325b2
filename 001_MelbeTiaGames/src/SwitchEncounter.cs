/*
 * Decides success from lists of switches that must be on or off. The encounter begins by itself on
 * late initialization and never fails.
 */
using System.Collections.Generic;
using MelbeTiaGames.Tools;
using UnityEngine;

public class SwitchEncounter : Encounter
{
    [Header("Switch Encounter")]

    [Tooltip("Switches that need to be On for success")]
    [SerializeField]
    private List<OnOffSwitch> onSwitches = new List<OnOffSwitch>();

    [Tooltip("Switches that need to be Off for success")]
    [SerializeField]
    private List<OnOffSwitch> offSwitches = new List<OnOffSwitch>();

    [Tooltip("Chest to activate on success")]
    [SerializeField]
    private TreasureChest chest;

    protected override void LateInitialize()
    {
        base.LateInitialize();
        // Begin is sent at once, so nothing else has to start this encounter.
        this.SendMsg(new Messages.Begin());
    }

    protected override bool CheckForSuccess()
    {
        return this.EnsureAllSwitchesAreSet(this.onSwitches, true) &&
            this.EnsureAllSwitchesAreSet(this.offSwitches, false);
    }

    protected override bool CheckForFailure()
    {
        return false;
    }

    /// <summary>
    /// A null or empty list counts as satisfied, so with both lists empty success holds
    /// immediately. Otherwise every switch must match shouldBeOn.
    /// </summary>
    private bool EnsureAllSwitchesAreSet(List<OnOffSwitch> switchesToTest, bool shouldBeOn)
    {
        if (switchesToTest.IsNullOrEmpty())
        {
            return true;
        }

        foreach (var onSwitch in switchesToTest)
        {
            if (onSwitch.IsOn != shouldBeOn)
            {
                return false;
            }
        }

        return true;
    }
}
