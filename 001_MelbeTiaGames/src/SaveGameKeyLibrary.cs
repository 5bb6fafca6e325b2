/*
 * Holds five SaveGameKey assets assigned in the inspector, one for Beat unlocking and four for
 * tutorial progress, and exposes each through a read-only property. Other code reads the keys
 * through the shared instance instead of holding its own references.
 */
using BitStrap;
using MelbeTiaGames.Tools;
using UnityEngine;

public class SaveGameKeyLibrary : Singleton<SaveGameKeyLibrary>
{
    [NotNull]
    [SerializeField]
    [Tooltip("The Key to use to lookup whether or not Beats are unlocked.")]
    private SaveGameKey hasPickedUpBeatKey;

    [NotNull]
    [SerializeField]
    [Tooltip("The Key to use to lookup whether or not the Player has crash landed in the Tutorial.")]
    private SaveGameKey hasCrashLandedInTutorial;

    [NotNull]
    [SerializeField]
    [Tooltip("The Key to use to lookup whether or not the Player has left the Vault in the Tutorial.")]
    private SaveGameKey hasLeftVaultInTutorial;

    [NotNull]
    [SerializeField]
    [Tooltip("The Key to use to lookup whether or not the Player has entered the Digsite in the Tutorial.")]
    private SaveGameKey hasEnteredDigsiteInTutorial;

    [NotNull]
    [SerializeField]
    [Tooltip("The Key to use to lookup whether or not the Player has completed the Tutorial.")]
    private SaveGameKey hasCompletedTutorial;

    /// <summary>
    /// The public name differs from its backing field. Both refer to the same key, the one whose
    /// tooltip covers whether Beats are unlocked.
    /// </summary>
    public SaveGameKey HasUnlockedBeats => this.hasPickedUpBeatKey;

    public SaveGameKey HasCrashLandedInTutorial => this.hasCrashLandedInTutorial;

    public SaveGameKey HasLeftVaultInTutorial => this.hasLeftVaultInTutorial;

    public SaveGameKey HasEnteredDigsiteInTutorial => this.hasEnteredDigsiteInTutorial;

    public SaveGameKey HasCompletedTutorial => this.hasCompletedTutorial;
}
