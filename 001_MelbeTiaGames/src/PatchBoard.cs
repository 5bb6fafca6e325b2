/*
 * Holds the hero's patch grid as a fixed list of slots for a 5x5 maximum, laid out row by row with
 * the current board size as the row stride, plus a parallel array of occupancy flags. A multi-cell
 * patch is stored only at its top-left root index, while SetSlotsOccupied marks every cell it
 * covers, and CanFitPatch and EquipPatch read those flags. Each change copies the whole board into
 * the current save data. Equipping adds the patch's max health, max energy and gear to the owning
 * hero, and unequipping reverses them. InitializeFromData rebuilds the list and the flags from a
 * Data snapshot.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using MelbeTiaGames.Tools;

/// Data container for Patches. An instance is held by the Hero.
/// All data needed by the Save system is extracted to the Data class

[Serializable]
public class PatchBoard
{
    /// <summary>
    /// The constructor sizes both the list and the flags for this maximum, so an upgrade never has
    /// to reallocate them.
    /// </summary>
    const int MaxPatchBoardSize = 5;
    const int DefaultPatchBoardSize = 3;
    const int MaxPatchSlots = MaxPatchBoardSize * MaxPatchBoardSize;

    /// <summary>
    /// This is the serializable snapshot that ExportToSaveData writes and InitializeFromData reads.
    /// EquippedPatches holds one GUID per list entry, empty slots included.
    /// </summary>
    [Serializable]
    public class Data
    {
        [SerializeField]
        public int PatchBoardSize;
        [SerializeField]
        public SaveableGUID[] EquippedPatches;

        public Data()
        {
            PatchBoardSize = DefaultPatchBoardSize;
            // An empty array tells InitializeFromData to fill the board with empty patches.
            EquippedPatches = new SaveableGUID[0];
        }

        public void ClearEquippedPatches()
        {
            EquippedPatches = new SaveableGUID[0];
        }
    }

    private Hero owner;
    private int patchBoardSize;
    /// <summary>
    /// This is a fixed-length slot list. The code treats any entry whose PatchSize.x is 0 as an
    /// empty slot.
    /// </summary>
    private List<Patch> equippedPatches;
    /// <summary>
    /// There is one flag per slot, indexed like equippedPatches. A flag is true wherever any patch
    /// covers the cell, not only at the patch's root.
    /// </summary>
    private bool[] slotOccupied;

    // For Serialization
    private PatchBoard()
    {

    }

    public PatchBoard(Hero owner)
    {
        this.owner = owner;
        this.patchBoardSize = DefaultPatchBoardSize;

        // All 25 slots start as the empty patch whatever the board size, and EquippedPatches
        // exposes only the first Area of them.
        this.equippedPatches = new List<Patch>(Enumerable.Repeat(
            Singleton<ItemLibrary>.Instance.EmptyPatch, MaxPatchSlots));
        this.slotOccupied = new bool[MaxPatchSlots];
    }

    public int Size
    {
        get { return this.patchBoardSize; }
    }

    public int Area
    {
        get { return this.patchBoardSize * this.patchBoardSize; }
    }

    public Patch[] EquippedPatches
    {
        // The first Area entries are exactly the cells of the current board, because the board
        // size is the row stride. For example, size 3 gives entries 0 to 8.
        get { return this.equippedPatches.Take(this.Area).ToArray(); }
    }

    public int CurrentHealthBoost
    {
        // Each boost count matches patch names across every stored entry, so a patch counts once,
        // at its root, whatever its size.
        get { return this.equippedPatches.Count(p => p.name.Contains("MaxHealth")); }
    }

    public int CurrentEnergyBoost
    {
        get { return this.equippedPatches.Count(p => p.name.Contains("MaxEnergy")); }
    }

    public int CurrentMultiToolBoost
    {
        get { return this.equippedPatches.Count(p => p.name == "DamageUpPatch_Bronze"); }
    }

    public int CurrentGadgetBoost
    {
        get { return this.equippedPatches.Count(p => p.name.Contains("GadgetDamage")); }
    }

    public int CurrentRechargeBoost
    {
        get { return this.equippedPatches.Count(p => p.name.Contains("EnergyRecharge")); }
    }

    public Vector2Int IndexToGridPos(int index)
    {
        // Slots are numbered row by row. With size 3, index 7 gives (1, 2), and GridPosToIndex
        // turns it back into 7. Both results change when the size grows.
        return new Vector2Int(index % this.patchBoardSize, index / this.patchBoardSize);
    }

    public int GridPosToIndex(Vector2Int gridPos)
    {
        return (gridPos.y * this.patchBoardSize) + gridPos.x;
    }

    public void InitializeFromData(Data data)
    {
        if (data != null)
        {
            this.patchBoardSize = data.PatchBoardSize;
            this.equippedPatches.Clear();

            // An empty array, as a fresh Data or ClearEquippedPatches leaves it, falls back to 25
            // empty patches.
            if (data.EquippedPatches.Length == 0)
            {
                // No Patches Equipped, use defaults
                this.equippedPatches.AddRange(Enumerable.Repeat(
                    Singleton<ItemLibrary>.Instance.EmptyPatch, MaxPatchSlots));
            }
            else
            {
                // Otherwise the list takes exactly as many entries as the saved array, and each
                // GUID is resolved through the item library.
                this.equippedPatches.AddRange(data.EquippedPatches.Select(
                    (p) => Singleton<ItemLibrary>.Instance.GetRewardFromGUID<Patch>(p)));
            }

            // The flags are rebuilt from the loaded roots before the board is written back to save
            // data. Patch effects on health, energy and gear are not applied again here.
            this.UpdateAllOccupiedFlags();
            this.HACKCommitToSave();
        }
    }

    public Data ExportToSaveData()
    {
        return new Data
               {
                   PatchBoardSize = this.patchBoardSize,
                   EquippedPatches = this.equippedPatches.Select(p => p.SaveableGUID).ToArray()
               };
    }

    public void UpgradePatchBoardSize()
    {
        // At 5x5 nothing moves and nothing is saved.
        if (this.patchBoardSize >= MaxPatchBoardSize)
        {
            return;
        }

        // Widening the stride from n to n+1 moves the start of row y forward by y slots, so each
        // root shifts by its own row number. For example, size 3, index 4 (row 1, column 1) moves
        // to 5, which is row 1, column 1 at size 4. Working from the highest index down means each
        // destination has already been vacated.
        for (int i = MaxPatchSlots - 1; i >= 0; --i)
        {
            if (this.equippedPatches[i].PatchSize.x != 0)
            {
                int yOffset = this.IndexToGridPos(i).y;
                if (yOffset > 0)
                {
                    this.equippedPatches[i + yOffset] = this.equippedPatches[i];
                    this.equippedPatches[i] = Singleton<ItemLibrary>.Instance.EmptyPatch;
                }
            }
        }

        // The size grows only after the moves, because IndexToGridPos above needs the old stride.
        // The flags are then rebuilt using the new stride.
        ++this.patchBoardSize;
        this.UpdateAllOccupiedFlags();
        this.HACKCommitToSave();
    }

    public bool CanFitPatch(Vector2Int patchSize, int index = -1)
    {
        // With no index given, the first entry whose PatchSize.x is 0 is tried. That entry can
        // still be a cell covered by a larger patch, which the flag check below rejects.
        index = index != -1 ? index : this.equippedPatches.FindIndex(p => p.PatchSize.x == 0);

        if (index == -1 || !this.IsPatchInBounds(patchSize, index))
        {
            return false;
        }

        // The loop walks columns index to index+width-1, then moves down rows by adding the board
        // size. For example, size 3, index 1 and a 2x2 patch check slots 1, 4, 2 and 5.
        for (int c = index; c < index + patchSize.x; ++c)
        {
            for (int r = c; r < c + (patchSize.y * this.patchBoardSize); r += this.patchBoardSize)
            {
                if (this.slotOccupied[r])
                {
                    return false;
                }
            }
        }

        return true;
    }

    public bool IsPatchInBounds(Vector2Int patchSize, int index = -1)
    {
        index = index != -1 ? index : this.equippedPatches.FindIndex(p => p.PatchSize.x == 0);
        // This is the patch's bottom-right cell. For example, at size 3, index 2 is (2, 0), and a
        // 2x2 patch reaches (3, 1), which is out of bounds.
        Vector2Int edge = this.IndexToGridPos(index) + patchSize - new Vector2Int(1, 1); ;

        return edge.x < this.patchBoardSize && edge.y < this.patchBoardSize;
    }

    public void EquipPatch(Patch patch, int index = -1)
    {
        // This uses the same default slot search as CanFitPatch, so the index that is checked and
        // the index that is written match.
        index = index != -1 ? index : this.equippedPatches.FindIndex(p => p.PatchSize.x == 0);

        // A patch that does not fit leaves the board, the save data and the hero unchanged.
        if (!this.CanFitPatch(patch.PatchSize, index))
        {
            return;
        }

        // Only the root slot stores the patch. The other covered cells keep their entries and are
        // tracked by the flags alone.
        this.equippedPatches[index] = patch;

        this.SetSlotsOccupied(index, patch.PatchSize, true);
        this.HACKCommitToSave();

        this.ApplyPatchBehavior(patch);
    }

    public void UnequipPatch(int index)
    {
        // A slot whose entry has the empty patch's GUID is ignored.
        if (this.equippedPatches[index].SaveableGUID == Singleton<ItemLibrary>.Instance.EmptyPatch.SaveableGUID)
        {
            return;
        }
            
        // The flags are cleared using the stored patch's size, so this must happen before the slot
        // is overwritten with the empty patch.
        this.SetSlotsOccupied(index, this.equippedPatches[index].PatchSize, false);
        this.RemovePatchBehavior(this.equippedPatches[index]);

        this.equippedPatches[index] = Singleton<ItemLibrary>.Instance.EmptyPatch;
        this.HACKCommitToSave();
    }

    public bool IsPatchEquipped(Patch patch)
    {
        return this.equippedPatches.Contains(patch);
    }

    /// <summary>
    /// Replaces the saved board as a whole with a fresh export rather than editing the saved copy
    /// in place.
    /// </summary>
    private void HACKCommitToSave()
    {
        // Huge hack to get around the inability to clear lists in JSONObject.
        Singleton<ApplicationManager>.Instance.CurrentSaveGameData.SavedPatchBoardData =
            this.ExportToSaveData();
    }

    private void SetSlotsOccupied(int patchRootIndex, Vector2Int patchSize, bool occupied)
    {
        // Uses the same column-then-row walk as CanFitPatch, with the current size as the stride.
        for (int c = patchRootIndex; c < patchRootIndex + patchSize.x; ++c)
        {
            for (int r = c; r < c + (patchSize.y * this.patchBoardSize); r += this.patchBoardSize)
            {
                this.slotOccupied[r] = occupied;
            }
        }
    }

    private void UpdateAllOccupiedFlags()
    {
        // This is a full rebuild: every flag is cleared, then each root with a nonzero PatchSize.x
        // is marked again. As a result, no flag set under an old stride survives.
        for (int i = 0; i < MaxPatchSlots; ++i)
        {
            this.slotOccupied[i] = false;
        }

        for (int i = 0; i < MaxPatchSlots; ++i)
        {
            if (this.equippedPatches[i].PatchSize.x != 0)
            {
                this.SetSlotsOccupied(i, this.equippedPatches[i].PatchSize, true);
            }
        }
    }

    private void ApplyPatchBehavior(Patch patch)
    {
        // Zero fields are skipped, so a patch with no health or energy bonus leaves those values
        // untouched.
        if (patch.HealthToAdd != 0)
        {
            this.AdjustMaxHealth(patch.HealthToAdd);
        }

        if (patch.MaxEnergyToAdd != 0)
        {
            this.AdjustMaxEnergy(patch.MaxEnergyToAdd);
        }

        if (patch.GearWhenEquipped != null)
        {
            // Gear granted by the patch goes into the owner's inventory.
            this.owner.Inventory.AddReward(patch.GearWhenEquipped);
        }
    }

    private void RemovePatchBehavior(Patch patch)
    {
        // Reverse everything that the patch did.
        if (patch.HealthToAdd != 0)
        {
            // Negating the same fields undoes exactly what ApplyPatchBehavior added.
            this.AdjustMaxHealth(-patch.HealthToAdd);
        }

        if (patch.MaxEnergyToAdd != 0)
        {
            this.AdjustMaxEnergy(-patch.MaxEnergyToAdd);
        }

        if (patch.GearWhenEquipped != null)
        {
            this.owner.Inventory.RemoveGear(patch.GearWhenEquipped);
        }
    }

    private void AdjustMaxHealth(int amount)
    {
        // A hero without a HealthUser gets no change. Otherwise the new maximum is also copied
        // into the save data's health Max, and AdjustMaxEnergy does the same for energy.
        HealthUser user = this.owner.GetComponent<HealthUser>();

        if (user != null)
        {
            Health health = user.Health;
            health.MaxHealth += amount;

            Singleton<ApplicationManager>.Instance.CurrentSaveGameData.SavedHealthPoints.Max = health.MaxHealth;
        }
    }

    private void AdjustMaxEnergy(int amount)
    {
        EnergyUser user = this.owner.GetComponent<EnergyUser>();

        if (user != null)
        {
            Energy energy = user.Energy;
            energy.MaxEnergy += amount;

            Singleton<ApplicationManager>.Instance.CurrentSaveGameData.SavedEnergyPoints.Max =
                energy.MaxEnergy;
        }
    }
}
