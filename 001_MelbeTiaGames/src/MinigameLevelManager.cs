/*
 * Sets up the minigame level for a variant: if the save shows the crew card was already seen, it
 * sets the music directly, skips and removes the intro encounter and activates the shout trigger,
 * then picks the starting door for the variant from a wrapped list.
 */
using MelbeTiaGames.Tools;
using UnityEngine;

public class MinigameLevelManager : GameLevelManager
{
    public const int NumMinigames = 1;

    [Header("MiniGame Level Manager")]
    [SerializeField]
    private Room introRoom = null;

    [SerializeField]
    [Tooltip("The MusicTrack to play for this level.")]
    private MusicTrack montysHaulMusic;

    [SerializeField]
    private CinematicEncounter introEncounter;

    [SerializeField]
    private Trigger shoutTrigger;

    [SerializeField]
    private Reward crewCard;

    [SerializeField]
    private DoorInteractable[] doorsForVariants;

    public void StartMontysHaulMusic()
    {
        // Sets the track on every room set of the zone, then starts it for the current set.
        this.Zone.SetMusicTrackOnAllRoomSets(this.montysHaulMusic);
        this.PlayCurrentRoomSetMusic();
    }

    protected override void SetupForCategoryVariant(int categoryVariantID)
    {
        // If we've already found the Monty Key, then skip the encounter
        var saveGame = ApplicationManager.Instance.CurrentSaveGameData;
        if (saveGame.HasSeenReward(this.crewCard))
        {
            // Manually start the music
            this.Zone.SetMusicTrackOnAllRoomSets(this.montysHaulMusic);

            this.introEncounter.Skip();
            // Destroy on the component removes only the encounter component, not its GameObject.
            Destroy(this.introEncounter);
            this.shoutTrigger.gameObject.SetActive(true);
        }

        var doorForVariant = (DoorInteractable)this.doorsForVariants.GetElementAtWrappedIndex(categoryVariantID);
        this.SetDefaultStartingDoor(doorForVariant);
    }
}
