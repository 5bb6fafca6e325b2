/*
 * Encounter that succeeds once its in-progress time is up and reports failure on every check while
 * failOnStart is set.
 */
using MelbeTiaGames.Tools;
using UnityEngine;

public class SimpleLockedEncounter : Encounter
{
	[Header("Simple Encounter")]
	[SerializeField]
	[Tooltip("Flag this true to fail immediately")]
	private bool failOnStart = false;

	protected override bool CheckForSuccess()
	{
		return this.IsInProgressTimeUp;
	}

	protected override bool CheckForFailure()
	{
		return this.failOnStart;
	}
}
