/*
 * Drives tutorial progress flags through the level's lifecycle hooks, and each milestone sets a
 * bool in the save data's tutorial progress and saves the game at once. Before setup, a saved flag
 * for having left the vault moves the start to checkpoint 1. Once the level is running, the
 * crash-landed flag is saved and the wreckage radio starts. Using the doors sets the vault-exit
 * and digsite flags.
 */
using UnityEngine;

public class TutorialLevelManager : GameLevelManager
{
    [Header("Tutorial Level Manager")]
    [SerializeField, Tooltip("The crash wreckage to sequence.")]
    private CrashWreckage crashWreckage;

    [NotNull(IgnorePrefab = true)]
    [SerializeField, Tooltip("Reference to the exterior door of the Vault exit.")]
    private DoorInteractable vaultExitExteriorDoor;

    [NotNull(IgnorePrefab = true)]
    [SerializeField, Tooltip("Reference to the exterior door of the Digsite.")]
    private DoorInteractable digsiteExteriorDoor;

    protected override void OnWaitForLevelSetupComplete()
    {
        base.OnWaitForLevelSetupComplete();


        // Requires both door references on the scene instance; the NotNull check ignores only the
        // prefab.
        this.vaultExitExteriorDoor.InteractUseBegun.AddListener(this.HandleVaultExitExteriorDoorUsed);
        this.digsiteExteriorDoor.InteractUseBegun.AddListener(this.HandleDigsiteDoorUsed);
    }

    protected override void OnEnterRunning()
    {
        base.OnEnterRunning();
        MelbeTiaGames.Tools.Singleton<ApplicationManager>.Instance.CurrentSaveGameData.TutorialProgress.SetBool(
            MelbeTiaGames.Tools.Singleton<SaveGameKeyLibrary>.Instance.HasCrashLandedInTutorial, 
            true);
        MelbeTiaGames.Tools.Singleton<MelbeTiaGames.Tools.SaveGame.SaveGameManager>.Instance.SaveCurrentGame();
        // The wreckage is optional; without one the radio sequence is skipped.
        this.crashWreckage?.BeginRadioSpeaking();
    }

    protected override void OnEnterWaitForLevelSetup()
    {
        base.OnEnterWaitForLevelSetup();

        // If we've made it past the first door into the vault, we need to start at the next checkpoint on reload
        if (MelbeTiaGames.Tools.Singleton<ApplicationManager>.Instance.CurrentSaveGameData.TutorialProgress.GetBool(
                MelbeTiaGames.Tools.Singleton<SaveGameKeyLibrary>.Instance.HasLeftVaultInTutorial, 
                false))
        {
            // The flag defaults to false, so a fresh save keeps the default checkpoint; the index
            // is set here, before setup completes.
            MelbeTiaGames.Tools.Singleton<ApplicationManager>.Instance.DesiredCheckpointIndex = 1;
        }
    }

    private void HandleVaultExitExteriorDoorUsed()
    {
        // Saving right away means a reload after using the door restarts from checkpoint 1 via
        // OnEnterWaitForLevelSetup.
        MelbeTiaGames.Tools.Singleton<ApplicationManager>.Instance.CurrentSaveGameData.TutorialProgress.SetBool(
            MelbeTiaGames.Tools.Singleton<SaveGameKeyLibrary>.Instance.HasLeftVaultInTutorial,
            true);
        MelbeTiaGames.Tools.Singleton<MelbeTiaGames.Tools.SaveGame.SaveGameManager>.Instance.SaveCurrentGame();
    }

    private void HandleDigsiteDoorUsed()
    {
        MelbeTiaGames.Tools.Singleton<ApplicationManager>.Instance.CurrentSaveGameData.TutorialProgress.SetBool(
            MelbeTiaGames.Tools.Singleton<SaveGameKeyLibrary>.Instance.HasEnteredDigsiteInTutorial,
            true);
        MelbeTiaGames.Tools.Singleton<MelbeTiaGames.Tools.SaveGame.SaveGameManager>.Instance.SaveCurrentGame();
    }
}
