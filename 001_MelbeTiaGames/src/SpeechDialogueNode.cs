/*
 * Dialogue node that speaks one GameStringInfo and offers a fixed set of player responses chosen
 * in the inspector. GetResponses expands the chosen ResponseSet into ResponseKey values and maps
 * each one, as an int, to its Response field. GetNextNodeForResponse looks up the player's
 * numbered choice in that map and otherwise falls back to defaultNode. IsLeafNode and HasResponses
 * are read from the same two fields, so editing possibleResponses or defaultNode changes how the
 * dialogue ends.
 */
using System;
using System.Collections.Generic;
using MelbeTiaGames.Tools;
using Rewired;
using UnityEngine;
using UnityEngine.Serialization;

/// <summary>
/// A speech node is a node with one piece of text that is able to respond to responses.
/// </summary>
public class SpeechDialogueNode : DialogueNode
{
    [SerializeField]
    [Tooltip("The string the speaker will say")]
    private GameStringInfo stringToSpeak;

    public override GameStringInfo StringToSpeak
    {
        get { return this.stringToSpeak; }
    }

    [Header("Responses")]
    [SerializeField]
    private SpeechDialogueNode.ResponseSet possibleResponses;

    /// <summary>
    /// A leaf only when there are no responses and no default next node.
    /// </summary>
    public override bool IsLeafNode
    {
        get
        {
            return this.possibleResponses == SpeechDialogueNode.ResponseSet.None && this.defaultNode == null;
        }
    }

    public override bool HasResponses
    {
        get
        {
            return this.possibleResponses != SpeechDialogueNode.ResponseSet.None;
        }
    }

    public override bool IsTalkable
    {
        get { return true; }
    }

    /// <summary>
    /// The int value of each key is both the response number callers pass in and the key in the
    /// GetResponses map: No is 0, Yes 1, A 2, and so on through D at 5. Reordering the members
    /// changes which response a number selects.
    /// </summary>
    public enum ResponseKey
    {
        No,
        Yes,
        A,
        B,
        C,
        D
    }

    /// <summary>
    /// Each lettered set contains the keys of the smaller sets before it, so ABC yields A, B and C.
    /// </summary>
    public enum ResponseSet
    {
        None,
        YesNo,
        A,
        AB,
        ABC,
        ABCD
    }

    [SerializeField]
    [Rewired.ActionIdProperty(typeof(RewiredConsts.Action))]
    private int actionIDForTooltip;
    public int ActionIDForTooltip { get { return actionIDForTooltip; } }

    [ConditionalShow("possibleResponses", true, (int)ResponseSet.YesNo)]
    [SerializeField]
    private Response yes;

    [ConditionalShow("possibleResponses", true, (int)ResponseSet.YesNo)]
    [SerializeField]
    private Response no;

    [ConditionalShow("possibleResponses", true, (int)ResponseSet.A, (int)ResponseSet.AB, (int)ResponseSet.ABC, (int)ResponseSet.ABCD)]
    [SerializeField]
    private Response a;

    [ConditionalShow("possibleResponses", true, (int)ResponseSet.AB, (int)ResponseSet.ABC, (int)ResponseSet.ABCD)]
    [SerializeField]
    private Response b;

    [ConditionalShow("possibleResponses", true, (int)ResponseSet.ABC, (int)ResponseSet.ABCD)]
    [SerializeField]
    private Response c;

    [ConditionalShow("possibleResponses", true, (int)ResponseSet.ABCD)]
    [SerializeField]
    private Response d;

    /// <summary>
    /// Used as the fallback whenever a response number is negative or not in the current set, not
    /// only when the set is None.
    /// </summary>
    [ConditionalShow("possibleResponses", true, (int)ResponseSet.None)]
    [SerializeField]
    [Tooltip("The next node in the sequence if there are no responses")]
    [FormerlySerializedAs("defaultNextNode")]
    private DialogueNode defaultNode;

    /// <summary>
    /// Example: with YesNo, response 1 returns yes.NextNode. Response -1, or response 2 (A), is not
    /// in the map, so defaultNode is returned.
    /// </summary>
    public override DialogueNode GetNextNodeForResponse(IList<DialogueNode> spokenNodes, int response = -1)
    {
        Dictionary<int, Response> responses = this.GetResponses();

        if (response >= 0 && responses.ContainsKey(response))
        {
            return responses[response].NextNode;
        }
        else
        {
            return this.defaultNode;
        }
    }

    /// <summary>
    /// Builds a new dictionary from possibleResponses on every call. For None the dictionary is
    /// empty.
    /// </summary>
    public override Dictionary<int, Response> GetResponses()
    {
        Dictionary<int, Response> responses = new Dictionary<int, Response>();
        List<ResponseKey> responseKeys = this.GetKeysForResponseType(this.possibleResponses);

        foreach (var responseKey in responseKeys)
        {
            responses.Add((int)responseKey, this.GetTransitionForResponse(responseKey));
        }

        return responses;
    }

    private Response GetTransitionForResponse(ResponseKey response)
    {
        switch (response)
        {
            case ResponseKey.No:
                return this.no;

            case ResponseKey.Yes:
                return this.yes;

            case ResponseKey.A:
                return this.a;

            case ResponseKey.B:
                return this.b;

            case ResponseKey.C:
                return this.c;

            case ResponseKey.D:
                return this.d;

            default:
                throw new System.ArgumentOutOfRangeException("Tried to get a Transition for an unrecognized reponse: " + response);
        }
    }

    /// <summary>
    /// Keys are added smallest set first, so ABCD lists A, B, C, D, and YesNo lists Yes before No.
    /// </summary>
    private List<ResponseKey> GetKeysForResponseType(ResponseSet type)
    {
        var keys = new List<ResponseKey>();

        // View cases like a function "use node type ABC, and technically it includes type AB, and A" 
        // it's at least easy to visualize
        switch (this.possibleResponses)
        {
            case ResponseSet.None:
                break;

            case ResponseSet.YesNo:
                keys.Add(ResponseKey.Yes);
                keys.Add(ResponseKey.No);
                break;

            case ResponseSet.A:
                keys.Add(ResponseKey.A);
                break;

            case ResponseSet.AB:
                keys.Add(ResponseKey.A);
                keys.Add(ResponseKey.B);
                break;

            case ResponseSet.ABC:
                keys.Add(ResponseKey.A);
                keys.Add(ResponseKey.B);
                keys.Add(ResponseKey.C);
                break;

            case ResponseSet.ABCD:
                keys.Add(ResponseKey.A);
                keys.Add(ResponseKey.B);
                keys.Add(ResponseKey.C);
                keys.Add(ResponseKey.D);
                break;

            default:
                throw new ArgumentOutOfRangeException();
        }

        return keys;
    }
}
