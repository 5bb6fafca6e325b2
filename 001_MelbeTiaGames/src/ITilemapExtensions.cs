/*
 * Lets depth lookups run on an ITilemap by fetching its Tilemap component and forwarding to that
 * Tilemap's own depth methods.
 */
using MelbeTiaGames.Tools;
using UnityEngine;
using UnityEngine.Tilemaps;

public static class ITilemapExtensions
{
	public static int GetClosestDepth(this ITilemap iTilemap, Vector2Int position)
	{
		return iTilemap.GetComponent<Tilemap>().GetClosestDepth(position);
	}

	public static int GetClosestDepthClamped(this ITilemap iTilemap, Vector2Int position)
	{
		return iTilemap.GetComponent<Tilemap>().GetClosestDepthClamped(position);
	}
}
