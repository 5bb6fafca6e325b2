/*
 * Inspector buttons for the attached Tilemap: one removes every tile, the other shrinks bounds to
 * used cells and then calls ResizeBounds to match them.
 */
using MelbeTiaGames.Tools;
using UnityEngine;
using UnityEngine.Tilemaps;

[RequireComponent(typeof(Tilemap))]
public class TilemapAddons : RBMonoBehaviour
{
	[BitStrap.Button]
	public void ClearTilemap()
	{
		var tilemap = this.GetExpectedComponent<Tilemap>();
		tilemap.ClearAllTiles();
	}

	[BitStrap.Button]
	public void CompressBounds()
	{
		var tilemap = this.GetExpectedComponent<Tilemap>();
		tilemap.CompressBounds();
		tilemap.ResizeBounds();
	}
}
