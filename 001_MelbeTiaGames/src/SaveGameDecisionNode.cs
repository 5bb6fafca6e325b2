using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

/// <summary>
/// Decision dialogue node to check if the SaveGameData contains a 
/// generic progression bool value.
/// </summary>
public class SaveGameDecisionNode : BoolDecisionDialogueNode
{
    [Header("Save Game Decision")]
    [SerializeField]
    [FormerlySerializedAs("saveGameKeyNEW")]
    private SaveGameKey saveGameKey;

    protected override bool ExecuteDecision(IList<DialogueNode> spokenNodes)
    {
        var saveFile = MelbeTiaGames.Tools.Singleton<ApplicationManager>.Instance.CurrentSaveGameData;
        // A key that was never set in the save reads as false.
        bool val = saveFile.GenericProgression.GetBool(saveGameKey, false);
        bool decision = val;

        return decision;
    }
}
