/*
 * Asset data for a statue: sprite, name and description strings, two position offsets and a health
 * config, set in the Unity inspector and exposed through read-only properties.
 */
using UnityEngine;

public class BioLabStatueInfo : ScriptableObject {
	[SerializeField]
	private HealthConfig health = null;

	// Visuals
	[SerializeField]
	private Sprite displaySprite = null;
	[SerializeField]
	private GameStringInfo enemyName = null;
	[SerializeField]
	private GameStringInfo enemyDescription = null;
	[SerializeField]
	private Vector3 offset = Vector3.zero;
	[SerializeField]
	private Vector3 talkNodeOffset = Vector3.zero;

	/// <summary>
	/// Reads through the health config, so a HealthConfig must be assigned first.
	/// </summary>
	public string HealthUserID => health.HealthUserID;

	public Sprite DisplaySprite => displaySprite;
	public Vector3 Offset => offset;
	public Vector3 TalkNodeOffset => talkNodeOffset;
	public GameStringInfo EnemyName => enemyName;
	public GameStringInfo EnemyDescription => enemyDescription;
}
