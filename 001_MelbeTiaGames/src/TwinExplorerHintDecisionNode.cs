using System.Collections.Generic;
using MelbeTiaGames.Tools;
using UnityEngine;

/// <summary>
/// Used for the Twin Explorer's Final Rescue quest. Picks the next node based on the biome of the room
/// the twin explorer is lost in.
/// </summary>
[CreateAssetMenu(menuName = "Chat/DialogueNodes/Temp Bool Decision Node")]
public class TwinExplorerHintDecisionNode : DialogueNode
{
	[Header("Explorer to Find")]
	[SerializeField]
	private PointOfInterestTags tagToFind;

	[Header("Next Nodes")]
	[SerializeField]
	private List<NodeForBiome> nodes;
	public override GameStringInfo StringToSpeak
	{
		get
		{
			return null;
		}
	}

	/// <summary>
	/// A leaf only when every entry has no node. An empty list also counts as a leaf.
	/// </summary>
	public override bool IsLeafNode
	{
		get
		{
			// We expect that at least one node was set to be a leaf. That's a bug if it isn't
			foreach (var node in this.nodes)
			{
				if (node.Node != null)
				{
					return false;
				}
			}

			return true;
		}
	}

	public override bool HasResponses
	{
		get
		{
			return false;
		}
	}

	/// <summary>
	/// Never shown, so Talker passes through it to the node it picks.
	/// </summary>
	public override bool IsTalkable
	{
		get
		{
			return false;
		}
	}

	/// <summary>
	/// Ignores the response and the spoken history. The choice depends only on the biome of the
	/// first cell whose point-of-interest tags equal tagToFind.
	/// </summary>
	public override DialogueNode GetNextNodeForResponse(IList<DialogueNode> spokenNodes, int response = -1)
	{
		var worldGrid = ApplicationManager.Instance.CurrentSaveGameData.CurrentWorldBlueprint.WorldGrid;
		var pointOfInterestCellPosition = RoomGridBlueprintSearcher.GetFirstCellMachingCriteria(
			worldGrid, 
			r => { return r.PointOfInterestTagsToSpawn == this.tagToFind; });

		// Just default to the foothills if we didn't find the explorer 
		// (although that should be game breaking and should be tested by someone)
		var targetBiomeId = BiomeID.Foothills;
		// (-1, -1) is the not-found value, so Foothills is kept in that case.
		if (pointOfInterestCellPosition != new Vector2Int(-1, -1))
		{
			var biomeContainingExplorer = worldGrid.GetBlueprintByLocalCoordinate(pointOfInterestCellPosition);
			targetBiomeId = biomeContainingExplorer.BiomeID;
		}

		DialogueNode nextNode = null;
		// The first entry for the biome wins. If none matches, null is returned, which ends the
		// conversation.
		foreach (var node in this.nodes)
		{
			if (node.BiomeID == targetBiomeId)
			{
				nextNode = node.Node;
				break;
			}
		}

		return nextNode;
	}

	public override Dictionary<int, Response> GetResponses()
	{
		// Empty dictionary for no responses
		return new Dictionary<int, Response>();
	}

	[System.Serializable]
	private class NodeForBiome
	{
		[SerializeField]
		private BiomeID biomeID;

		[SerializeField]
		private DialogueNode node;

		public BiomeID BiomeID
		{
			get { return this.biomeID; }
			set { this.biomeID = value; }
		}

		public DialogueNode Node
		{
			get { return this.node; }
			set { this.node = value; }
		}
	}
}
