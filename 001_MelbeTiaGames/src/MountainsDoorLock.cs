/*
 * Decides on load whether a door stays sealed. If the save marks the door as opened before, it is
 * unlocked and opened at once. Otherwise each seal switch is set on or off by whether its biome's
 * boss is defeated, and the door unlocks only when every listed biome is done. Seal switches are
 * shown only while the door remains locked.
 */
using System;
using UnityEngine;
using MelbeTiaGames.Tools;
using StateMachineState = MelbeTiaGames.StateMachine.StateMachine.State;

[RequireComponent(typeof(Door))]
public class MountainsDoorLock : RBMonoBehaviour
{
    [Serializable]
    private class SealsForBiomes
    {
        public BiomeID Biome;
        public OnOffSwitch Seal;
    }
  
    [SerializeField] private SaveGameKey doorHasBeenOpenedKey;
    [SerializeField] private SealsForBiomes[] seals;

    protected override void LateInitialize()
    {
        base.LateInitialize();

        // An empty seals array leaves this true, so the door unlocks.
        bool allDoorsUnlocked = true;
        SaveGameData data = ApplicationManager.Instance.CurrentSaveGameData;
        // This early return skips the seal updates entirely.
        if (data.GenericProgression.GetBool(doorHasBeenOpenedKey))
        {
            Door door = this.GetExpectedComponent<Door>();
            door.SendMsg(new Door.Messages.Unlock());
            door.SendMsg(new Door.Messages.OpenImmediately());
            SetSealSwitchesVisible(false);
            return;
        }

        foreach (SealsForBiomes entry in seals)
        {
            if (data.IsBossDefeatedForBiome(entry.Biome))
            {
                entry.Seal.DebugTurnOn();
                // Both the live switch state and StartsOn are set, keeping them consistent.
                entry.Seal.StartsOn = true;
                continue;
            }

            entry.Seal.DebugTurnOff();
            entry.Seal.StartsOn = false;
            allDoorsUnlocked = false;
        }

        if (allDoorsUnlocked)
        {
            Door door = this.GetExpectedComponent<Door>();
            door.SendMsg(new Door.Messages.Unlock());
            SetSealSwitchesVisible(false);
            return;
        }

        SetSealSwitchesVisible(true);
    }

    private void SetSealSwitchesVisible(bool visible)
    {
        foreach (SealsForBiomes entry in seals)
        {
            entry.Seal.gameObject.SetActive(visible);
        }
    }
}
