/*
 * Decision node that reads an integer from the save's generic progression by key. It compares that
 * integer with a fixed value using the chosen operator, giving the bool that the base decision
 * node branches on.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

/// <summary>
/// Decision dialogue node to check if the SaveGameData contains a 
/// generic progression int value.
/// </summary>
public class SaveGameIntDecisionNode : BoolDecisionDialogueNode
{
    [Header("Save Game Decision")]
    [SerializeField]
    [FormerlySerializedAs("saveGameKeyNEW")]
    private SaveGameKey saveGameKey;

    [SerializeField]
    private Operation operation;

    /// <summary>
    /// The saved value is always the left operand. For example, LessThan with a comparison value of
    /// 5 is true when the saved value is 4 or lower.
    /// </summary>
    private enum Operation
    {
        Equals,
        LessThan,
        LessThanOrEqual,
        GreaterThan,
        GreaterThanOrEqual
    }

    [SerializeField]
    [FormerlySerializedAs("expectedValue")]
    private int comparisonValue;

    protected override bool ExecuteDecision(IList<DialogueNode> spokenNodes)
    {
        var saveFile = MelbeTiaGames.Tools.Singleton<ApplicationManager>.Instance.CurrentSaveGameData;

        // A key with no stored value reads as 0. With GreaterThan 0, the decision stays false
        // until something writes the key.
        int val = saveFile.GenericProgression.GetInt(saveGameKey, 0);
        bool decision = EvaluateExpression(val, this.comparisonValue);

        return decision;
    }

    /// <summary>
    /// Evaluate the the operation of this expression
    /// </summary>
    private bool EvaluateExpression(int lhs, int rhs)
    {
        // Stays false if operation holds a value that none of the cases match.
        bool result = false;
        switch (this.operation)
        {
            case Operation.Equals:
                result = (lhs == rhs);
                break;
            case Operation.LessThan:
                result = (lhs < rhs);
                break;
            case Operation.LessThanOrEqual:
                result = (lhs <= rhs);
                break;
            case Operation.GreaterThan:
                result = (lhs > rhs);
                break;
            case Operation.GreaterThanOrEqual:
                result = (lhs >= rhs);
                break;
        }

        return result;
    }
}
