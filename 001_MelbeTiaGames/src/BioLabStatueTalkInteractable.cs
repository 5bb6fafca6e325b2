using MelbeTiaGames.Tools;
using UnityEngine;
using MelbeTiaGames.Tools.SaveGame;

/// <summary>
/// Special talking interactable for Biolab. Has specialized logic for handling Statues.
/// </summary>
public class BioLabStatueTalkInteractable : TalkInteractable
{
    [Header("BioLab Statue Talk Interactable")]
    [SerializeField]
    [Tooltip("")]
    private DialogueNode statsNode;

    [SerializeField]
    [Tooltip("")]
    private DialogueNode confirmNode;

    [SerializeField]
    [Tooltip("")]
    private DialogueNode questionNode;

    // Additional info that the this class uses for display purposes
    public string StatueEnemyName { get; set; }

    public string StatueEnemyDescription { get; set; }

    public int NumKills { get; set; }

    protected override void Initialize()
    {
        base.Initialize();

        // Listens to every root advance and checks the Talker's current node for the confirm step.
        this.RootAdvanceCallback.AddListener(this.HandleRootNodeAdvanced);
    }

    protected override void LateInitialize()
    {
        base.LateInitialize();

        // Handle special case on level-load (or return to BioLab) to see if this Statue and its buff needs to be
        // re-activated
        var saveGame = Singleton<SaveGameManager>.Instance.GetCurrentSaveGame();
        var thisStatue = this.GetExpectedComponent<BioLabStatue>();
        // On load, the bonus is on only if this statue's enemy matches the saved favoured enemy,
        // so at most one statue reactivates it.
        thisStatue.SetDamageBonusOn(thisStatue.StatueEnemyHealthUserID == saveGame.FavoredEnemyOffenseID);
    }

    protected override object[] HandleGetStringParams(DialogueNode dialogueNode)
    {
        if (dialogueNode == this.statsNode)
        {
            // Parameter order is name, description, kill count; the stats strings must use this
            // order.
            return new object[] { this.StatueEnemyName, this.StatueEnemyDescription, this.NumKills };
        }
        else if (dialogueNode == this.questionNode)
        {
            return new object[] { this.StatueEnemyName };
        }
        else
        {
            return base.HandleGetStringParams(dialogueNode);
        }
    }

    private void HandleRootNodeAdvanced()
    {
        // Confirming selects this statue and refreshes its display immediately.
        if (this.Talker.CurrentDialogNode == this.confirmNode)
        {
            // Makes clear that this statue has been selected by the player as their 'Most Hated Enemy'
            this.SetThisStatueAsDamageBonus();
            this.GetExpectedComponent<BioLabStatue>().RefreshDisplayStatue();
        }
    }

    private void SetThisStatueAsDamageBonus()
    {
        // Every statue in the scene is switched off first so exactly one holds the bonus.
        var allStatues = SceneExtensions.FindComponentsOfType<BioLabStatue>(this.gameObject.scene, false);
        foreach (var statue in allStatues)
        {
            statue.SetDamageBonusOn(false);
        }

        var saveGame = Singleton<SaveGameManager>.Instance.GetCurrentSaveGame();
        var thisStatue = this.GetExpectedComponent<BioLabStatue>();
        // Saving the favoured enemy ID is what lets LateInitialize restore the bonus after reload.
        saveGame.FavoredEnemyOffenseID = thisStatue.StatueEnemyHealthUserID;
        thisStatue.SetDamageBonusOn(true);
    }
}
