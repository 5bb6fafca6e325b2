/*
 * Prepares a core encounter scene for the current biome from save data. Five seal effects are each
 * given a biome in an order rotated to the current biome. Seals for other biomes whose boss is
 * defeated jump straight to their beam-up state. The cinematic trigger is switched off if this
 * biome's boss is already defeated. Only this biome's rune is shown and the end cinematic is set
 * up. Both success and failure checks return false.
 */
using MelbeTiaGames.Tools;
using System;
using System.Collections.Generic;
using UnityEngine;

public class SparkliteCoreEncounter : Encounter
{
    [Header("Sparklite Core Encounter")]
    [SerializeField]
    private BiomeID currentBiome;

    [SerializeField]
    [NotNull(IgnorePrefab = true)]
    [Tooltip("The seal FX in the encounter")]
    private List<VaultSeal> sealFX;

    [SerializeField]
    [NotNull(IgnorePrefab = true)]
    [Tooltip("The cinematic this core encounter will play")]
    private SparkliteCoreEndCinematic cinematic;

    [SerializeField]
    [Tooltip("The runes for each biome.")]
    private List<RuneAtBiome> runes;

    [SerializeField]
    [NotNull(IgnorePrefab = true)]
    [Tooltip("The trigger that starts the cinematic. " +
        "If this biome has already been completed, we need to disable it.")]
    private Trigger cinematicTrigger;

    protected override void LateInitialize()
    {
        base.LateInitialize();

        // Orient the FX for the seals based on the biome.
        // Then set all the seals that are complete as up already
        var desiredSealOrientation = GetSealOrientationForBiome(currentBiome);
        // On a mismatch setup stops here, so the runes and the cinematic are not set up either.
        if (desiredSealOrientation.Count != sealFX.Count)
        {
            // Something is wrong with our setup
            return;
        }

        var saveData = MelbeTiaGames.Tools.Singleton<ApplicationManager>.Instance.CurrentSaveGameData;
        for (int i = 0; i < desiredSealOrientation.Count; i++)
        {
            var biome = desiredSealOrientation[i];
            var biomeCompleted = saveData.IsBossDefeatedForBiome(biome);
            this.sealFX[i].SetBiome(biome);
            if (biomeCompleted)
            {
                if (biome == this.currentBiome)
                {
                    // This boss was already defeated, and this encounter repeats itself if we don't disable it.
                    this.cinematicTrigger.gameObject.SetActive(false);
                }
                else
                {
                    // Fast-forward this light to up
                    this.sealFX[i].FastForwardLaser(VaultSealLaserFX.AnimSequence.VaultBeamUp);
                }
            }
        }

        // Show only the rune for the current biome
        foreach (var runeAtBiome in this.runes)
        {
            // Every rune object is toggled, so runes for other biomes are hidden even if they
            // start active.
            runeAtBiome.Rune.SetActive(runeAtBiome.Biome == this.currentBiome);
        }

        this.cinematic.SetupCinematicForBiome(this.currentBiome);
    }

    /// <summary>
    /// Rotates a fixed five-biome order by the desired biome's index. For Desert, at index 2, the
    /// list is shifted twice with ShiftAllDown. A biome not in the list leaves the index at 0 and
    /// the order unchanged.
    /// </summary>
    private List<BiomeID> GetSealOrientationForBiome(BiomeID desiredBiome)
    {
        var tmp = new List<BiomeID> {
            BiomeID.Foothills,
            BiomeID.Mountains,
            BiomeID.Desert,
            BiomeID.Swamp,
            BiomeID.Forest
        };

        int startBottomIndex = 0;
        for (int i = 0; i < tmp.Count; i++)
        {
            if (tmp[i] == desiredBiome)
            {
                startBottomIndex = i;
            }
        }

        for (int i = 0; i < startBottomIndex; i++)
        {
            tmp.ShiftAllDown();
        }

        return tmp;
    }

    /// <summary>
    /// Neither check ever reports true, so these checks never end the encounter with success or
    /// failure.
    /// </summary>
    protected override bool CheckForSuccess()
    {
        return false;
    }

    protected override bool CheckForFailure()
    {
        return false;
    }

    protected override void OnSuccessEnter()
    {
        base.OnSuccessEnter();
    }

    [Serializable]
    private class RuneAtBiome
    {
        public BiomeID Biome;
        public GameObject Rune;
    }
}
