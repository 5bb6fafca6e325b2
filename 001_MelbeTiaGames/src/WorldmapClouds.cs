using UnityEngine;
using System;
using System.Collections.Generic;
using UnityEngine.Tilemaps;
using MelbeTiaGames.Tools;

/// <summary>
/// Controls the way cloud overlay tiles appear on the worldmap
/// </summary>
[RequireComponent(typeof(Tilemap))]
public class WorldmapClouds : RBMonoBehaviour
{
	#region Inspector Properties

	[SerializeField]
	private TileBase cloudTile;
	#endregion

	private Tilemap cloudTilemap;

	public int Width
	{
		get { return this.Tilemap.cellBounds.size.x; }

	}

	public int Height
	{
		get { return this.Tilemap.cellBounds.size.y; }
	}

	/// <summary>
	/// Gets the tilemap for Clouds
	/// </summary>
	/// <value>The world tilemap.</value>
	private Tilemap Tilemap
	{
		get
		{
			if (this.cloudTilemap == null)
			{
				this.cloudTilemap = this.GetExpectedComponent<Tilemap>();
			}

			return this.cloudTilemap;
		}
	}

	public void SetVisbileCoordinates(Vector2Int size, ICollection<WorldmapCoordinate> exploredCoordinates)
	{
		// Cloud tiles are rebuilt from scratch every time; nothing from an earlier world remains.
		this.Clear();

		// Make the tilemap one cell bigger
		int mapBorderSizeInCells = 1;
		// A 1-cell border on each side, so a 5 x 4 world gives a 7 x 6 cloud map.
		Vector2Int mapSize = size + Vector2Int.one * mapBorderSizeInCells * 2;

		for (int x = 0; x < mapSize.x; ++x)
		{
			for (int y = 0; y < mapSize.y; ++y)
			{
				// Start with all cloud tiles
				this.Tilemap.SetTile(new Vector3Int(x, y, 0), this.cloudTile);
			}
		}

		// Now clear away the valid coordinates
		for (int x = 0; x < size.x; ++x)
		{
			for (int y = 0; y < size.y; ++y)
			{
				Vector2Int cell = new Vector2Int(x, y);
				// The debug flag uncovers every room; coordinates are looked up on layer 0 only.
				bool shouldShowCoordinate = SparkliteDebug.IsWorldMapVisible ||
					exploredCoordinates.Contains(new WorldmapCoordinate(0, cell));

				// Coordinates are shifted by the border width so world cell (0,0) sits at cloud
				// cell (1,1).
				Vector2Int shiftedTilePosition = cell + Vector2Int.one * mapBorderSizeInCells;

				TileBase tile = shouldShowCoordinate ? null : this.cloudTile;
				this.Tilemap.SetTile(shiftedTilePosition.ToVector3Int(), tile);
			}
		}
	}

	public void Clear()
	{
		this.Tilemap.ClearAllTiles();
	}
}
