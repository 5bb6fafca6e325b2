using UnityEngine;
using MelbeTiaGames.Tools;

public class VaultLevelManager : GameLevelManager
{
    public const int NumVaults = 5;

    [Header("Vault Level Manager")]
    [SerializeField]
    private DoorInteractable[] doorsForVariants;

    [SerializeField]
    private ItemRackInteractable[] finishingItemRacks;

    [SerializeField,
        Tooltip("The MusicTrack to play for this level.")]
    private MusicTrack vaultMusic;

    /// <summary>
    /// The assiged variant for the vault, based on which station is selected
    /// </summary>
    protected override void SetupForCategoryVariant(int categoryVariantID)
    {
        // numDoors is not read below.
        int numDoors = this.doorsForVariants.Length;

        // Wrapped indexing lets any variant ID map to a door; with 2 doors, variant 3 selects door
        // 1.
        DoorInteractable door = this.doorsForVariants.GetElementAtWrappedIndex(categoryVariantID);
        this.SetDefaultStartingDoor(door);
        
        // Save progress when we've looted the stuff
        foreach(var item in this.finishingItemRacks)
        {
            // Handlers are added each time this runs and never removed, so a second call would
            // save completion twice per award.
            item.ItemAwarded += this.SaveVaultCompleted;
        }

        // Music is defined on the Zone because it all gats assigned
        this.Zone.SetMusicTrackOnAllRoomSets(this.vaultMusic);
    }

    private void SaveVaultCompleted()
    {
        // Completion is recorded for the assigned variant only and is not saved to disk here.
        ApplicationManager.Instance.CurrentSaveGameData.SetVaultCompleted(this.AssignedCategoryVariantID);
    }
}
