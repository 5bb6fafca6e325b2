using MelbeTiaGames.Tools;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Dialogue node that checks if a boss is defeated
/// </summary>
public class BossDefeatedDecisionNode : BoolDecisionDialogueNode
{
	#region Inspector
	[Header("Boss Defeated Decision")]
	[SerializeField]
	private BiomeID bossBiome;
	#endregion
	protected override bool ExecuteDecision(IList<DialogueNode> spokenNodes)
	{
		// Reads the current save data each time the node is evaluated, so the result follows the
		// latest save state.
		return Singleton<ApplicationManager>.Instance.CurrentSaveGameData.IsBossDefeatedForBiome(this.bossBiome);
	}
}
