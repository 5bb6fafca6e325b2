/*
 * Succeeds once every tracked treasure chest is open and never fails. Tracked chests come from the
 * serialized list plus, when automatic finding is on, unopened chests found among the children in
 * LateInitialize. RemoveTrackedChest lets other code drop a chest from the check, and an empty
 * list counts as success on the first Playing update.
 */
using MelbeTiaGames.Tools;
using System.Collections.Generic;
using UnityEngine;

public class ChestEncounter : Encounter
{
    [Header ("Chest Encounter")]
    [Tooltip ("Flag this true if component should just look for the chests in its children")]
    [SerializeField]
    private bool automaticallyFindChests = true;

    [Tooltip ("List of Treasure Chests within the encounter")]
    [SerializeField]
    private List<TreasureChest> chests = new List<TreasureChest>();

    /// <summary>
    /// Untracked chests are left alone, so removing one twice does nothing.
    /// </summary>
    public void RemoveTrackedChest(TreasureChest chest)
    {
        if (this.chests.Contains (chest))
        {
            this.chests.Remove (chest);
        }
    }

    protected override void LateInitialize()
    {
        base.LateInitialize();

        if (this.automaticallyFindChests)
        {
            this.CacheChildrenChests();
        }
    }

    protected override bool CheckForSuccess()
    {
        return this.AreAllChestsOpen ();
    }

    protected override bool CheckForFailure()
    {
        return false;
    }

    private void CacheChildrenChests()
    {
        // The list comes from a pool and is handed back to ListPool after the loop.
        List<TreasureChest> childChests = this.GetComponentsInChildrenPooled<TreasureChest>(false);

        // We manually loop instead of a linq query, because calling ToList would allocate more garbage
        foreach (TreasureChest chest in childChests)
        {
            // Already-open children and chests already in the serialized list are skipped, so no
            // chest is tracked twice.
            if (false == chest.IsOpen && false == this.chests.Contains(chest))
            {
                this.chests.Add(chest);
            }
        }
        ListPool.Free(childChests);
    }

    private bool AreAllChestsOpen ()
    {
        // No chests means the encounter succeeds at once; for example, all children already open
        // with an empty list.
        if (this.chests == null || this.chests.Count == 0)
        {
            return true;
        }

        foreach (TreasureChest chest in this.chests)
        {
            if (chest.IsOpen == false)
            {
                return false;
            }
        }

        return true;
    }
}
