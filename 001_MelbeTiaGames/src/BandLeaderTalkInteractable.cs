using MelbeTiaGames.Tools;
using UnityEngine;

/// <summary>
/// Interactble for Town's Band Leader NPC.
/// </summary>
public class BandLeaderTalkInteractable : TalkInteractable
{
    [Header("Band Leader")]
    [SerializeField]
    private BeatsConcertCinematic concertCinematic;

    [SerializeField]
    private SaveGameKey beatsDiscoveredkey;

    [SerializeField]
    private DialogueNode undiscoveredBeatNode;

    [SerializeField]
    private DialogueNode goFindBeatsNode;

    [SerializeField]
    private DialogueNode startConcertNode;

    [SerializeField]
    private DialogueNode startConcertNoRewardNode;

    [SerializeField]
    private DialogueNode comeBackWhenYouGetMoreNode;

    [SerializeField]
    private DialogueNode repeatMasterpieceNode;

    public enum LeaderAnimIDs
    {
        SwayLoop, BounceLoop
    }

    protected override void OnEnterUseInteractable()
    {
        // Decide what we're going to say
        this.SetNextTextNode(this.GetRootDialogueNode());

        base.OnEnterUseInteractable();
    }

    /// <summary>
    /// Checks run in priority order: undiscovered beats, maximum tier reached, none found, then
    /// concert eligibility.
    /// </summary>
    private DialogueNode GetRootDialogueNode()
    {
        var saveData = Singleton<ApplicationManager>.Instance.CurrentSaveGameData;

        if (saveData.GenericProgression.GetBool(this.beatsDiscoveredkey, false) == false)
        {
            return this.undiscoveredBeatNode;
        }

        // Once the highest Beats tier has been awarded, only the masterpiece repeat line is shown.
        if (saveData.MaxAwardedBeatsTier >= SaveGameData.MaxBeatsTier)
        {
            return this.repeatMasterpieceNode;
        }

        // If no Beats have been found yet, tell the player to go find some.
        if (saveData.GetTotalNumBeatsFound() <= 0)
        {
            return this.goFindBeatsNode;
        }

        // The rewarding concert starts whenever there are pending Beat rewards
        var pendingBeatsRewardTiers = saveData.GetPendingBeatsRewardTiers();

        // The rewarding concert is offered whenever at least one reward tier is pending; otherwise
        // the no-reward concert is used if it has never been played, else the come-back node.
        bool qualifiesForConcert = pendingBeatsRewardTiers.Count > 0;
        if (qualifiesForConcert == false)
        {
            return this.concertCinematic.PlayCount < 1 ? this.startConcertNoRewardNode : this.comeBackWhenYouGetMoreNode;
        }

        return this.startConcertNode;
    }
}
