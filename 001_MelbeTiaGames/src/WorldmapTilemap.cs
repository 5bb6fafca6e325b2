/*
 * Builds the worldmap's tile image from a WorldBlueprint. Each cell gets a biome-specific path
 * tile chosen by its room's exits. Known-but-unseen rooms also get a fog tile on a separate
 * tilemap, and rooms with RoomInfo get a stamp sprite object. A ring of closed tiles is then drawn
 * just outside the grid, with its corners copied from neighbouring ring tiles. Clear runs first on
 * every populate, destroying earlier stamps and wiping both tilemaps, so repeated calls don't
 * stack.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.Tilemaps;
using MelbeTiaGames.Tools;

/// <summary>
/// Represents the visual representation of the worldmap
/// </summary>
[RequireComponent(typeof(Tilemap))]
public class WorldmapTilemap : RBMonoBehaviour
{
	#region Inspector Properties

	[SerializeField]
	private WorldmapPathTileGroup foothillsMapTiles;

	[SerializeField]
	private WorldmapPathTileGroup forestMapTiles;

	[SerializeField]
	private WorldmapPathTileGroup mountainsMapTiles;

	[SerializeField]
	private WorldmapPathTileGroup desertMapTiles;

	[SerializeField]
	private WorldmapPathTileGroup swampMapTiles;

	[SerializeField]
	private WorldmapPathTileGroup outOfBoundsTiles;

	[SerializeField]
	private Tilemap fogTilemap;

	[SerializeField]
	private TileBase fogTile;

	#endregion

	private Tilemap tilemap;

	/// <summary>
	/// These are serialized just so that the WorldMap Checker can delete them when regenerated from a new scene.
	/// </summary>
	[ReadOnly, SerializeField, Tooltip("These are serialized just so that the WorldMap Checker can delete them when regenerated from a new scene.")]
	private List<GameObject> stamps;

	/// <summary>
	/// Measured from the tilemap's cell bounds, so after PopulateForWorld it includes the border
	/// ring. For example, a 5x4 world spans cells -1..5 by -1..4, which is 7 by 6 cells.
	/// </summary>
	public int Width
	{
		get { return this.Tilemap.cellBounds.size.x; }

	}

	public int Height
	{
		get { return this.Tilemap.cellBounds.size.y; }
	}

	/// <summary>
	/// Gets the tilemap for the world.
	/// </summary>
	/// <value>The world tilemap.</value>
	private Tilemap Tilemap
	{
		get
		{
			if (this.tilemap == null)
			{
				this.tilemap = this.GetExpectedComponent<Tilemap>();
			}

			return this.tilemap;
		}
	}

	public void PopulateForWorld(WorldBlueprint world, Worldmap.WorldExploration exploration)
	{
		// Clear first
		this.Clear();

		for (int x = 0; x < world.Dimensions.x; ++x)
		{
			for (int y = 0; y < world.Dimensions.y; ++y)
			{
				Vector2Int cell = new Vector2Int(x, y);

				BiomeID biomeID = world.GetBiomeIDForCell(cell);
				WorldmapPathTileGroup tileGroup = this.GetWorldmapPathTileGroupForBiomeID(biomeID);

				// Cells missing from exploration stay EmptyRoom, so they show the hidden stamp and
				// no fog; the debug flag only upgrades cells that are present.
				RoomExplorationStatus explorationStatus = RoomExplorationStatus.EmptyRoom;
				WorldmapCoordinate roomCoordinate = new WorldmapCoordinate(0, cell);
				if (exploration.ContainsKey(roomCoordinate))
				{
					explorationStatus = SparkliteDebug.IsWorldMapVisible ? RoomExplorationStatus.Explored : exploration[roomCoordinate];
				}

				RoomBlueprint blueprint = world.GetRoomBlueprintAtCell(cell);
				TileBase tile = tileGroup.GetTileForExits(blueprint.Exits);

				// World cell (x, y) maps straight to tile (x, y); the border ring then sits at -1
				// and at Dimensions on each axis.
				Vector3Int shiftedTilePosition = cell.ToVector3Int();
				this.Tilemap.SetTile(shiftedTilePosition, tile);

				// If this tile is known but unseen, add a fog tile to this position
				if (explorationStatus == RoomExplorationStatus.KnownButUnseen)
				{
					// The fog tilemap is cleared by Clear, so only fog for this world remains.
					this.fogTilemap.SetTile(shiftedTilePosition, this.fogTile);
				}

				// Spawn stamp
				if (blueprint.RoomInfo != null)
				{
					// Explored and known-but-unseen rooms show their normal stamp and every other
					// status shows MapStampHidden; a null sprite spawns nothing.
					Sprite stamp = (explorationStatus == RoomExplorationStatus.Explored || 
						explorationStatus == RoomExplorationStatus.KnownButUnseen) ? 
						blueprint.RoomInfo.MapStamp : blueprint.RoomInfo.MapStampHidden;

					if (stamp != null)
					{
						Vector3 worldPosition = this.Tilemap.GetCellCenterWorld(cell.ToVector3Int());
						GameObject go = new GameObject("Stamp_" + blueprint.RoomInfo.name);
						// Stamps go on BlueprintWorldmapFade, the only layer
						// WorldmapRenderTexture's camera renders.
						go.layer = GameLayers.BlueprintWorldmapFade;
						go.transform.position = worldPosition;
						go.transform.SetParent(this.transform);
						SpriteRenderer sr = go.AddComponent<SpriteRenderer>();
						sr.sprite = stamp;
						sr.sortingLayerID = GameLayers.BlueprintWorldmapFadeSortingID;
						sr.sortingOrder = 1;
						// Tracked so Clear can destroy them on the next populate.
						this.stamps.Add(go);
					}
				}
			}
		}

		// Make the walls around the worldmap
		// Top
		for (int x = 0; x < world.Dimensions.x; ++x)
		{
			// Each wall tile uses the biome of the edge room beside it and that biome's
			// Closed-exits tile, one cell outside the grid.
			Vector2Int topCell = new Vector2Int(x, world.Dimensions.y - 1);
			Vector2Int worldTopCell = topCell + Vector2Int.up;

			RoomBlueprint blueprint = world.GetRoomBlueprintAtCell(topCell);
			TileBase tile = this.GetWorldmapPathTileGroupForBiomeID(blueprint.BiomeID).GetTileForExits(RoomExits.Layouts.Closed);
			this.Tilemap.SetTile(worldTopCell.ToVector3Int(), tile);
		}

		// Bottom
		for (int x = 0; x < world.Dimensions.x; ++x)
		{
			Vector2Int bottomCell = new Vector2Int(x, 0);
			Vector2Int worldBottomCell = bottomCell + Vector2Int.down;

			RoomBlueprint blueprint = world.GetRoomBlueprintAtCell(bottomCell);
			TileBase tile = this.GetWorldmapPathTileGroupForBiomeID(blueprint.BiomeID).GetTileForExits(RoomExits.Layouts.Closed);
			this.Tilemap.SetTile(worldBottomCell.ToVector3Int(), tile);
		}

		// Left
		for (int y = 0; y < world.Dimensions.y; ++y)
		{
			Vector2Int leftCell = new Vector2Int(0, y);
			Vector2Int worldLeftCell = leftCell + Vector2Int.left;

			RoomBlueprint blueprint = world.GetRoomBlueprintAtCell(leftCell);
			TileBase tile = this.GetWorldmapPathTileGroupForBiomeID(blueprint.BiomeID).GetTileForExits(RoomExits.Layouts.Closed);
			this.Tilemap.SetTile(worldLeftCell.ToVector3Int(), tile);
		}

		// Right
		for (int y = 0; y < world.Dimensions.y; ++y)
		{
			Vector2Int rightCell = new Vector2Int(world.Dimensions.x - 1, y);
			Vector2Int worldRightCell = rightCell + Vector2Int.right;

			RoomBlueprint blueprint = world.GetRoomBlueprintAtCell(rightCell);
			TileBase tile = this.GetWorldmapPathTileGroupForBiomeID(blueprint.BiomeID).GetTileForExits(RoomExits.Layouts.Closed);
			this.Tilemap.SetTile(worldRightCell.ToVector3Int(), tile);
		}

		// Corners
		// Bottom-left
		CopyTileFromTileAtOffset(new Vector2Int(-1, -1), Vector2Int.up);

		// Bottom-right
		CopyTileFromTileAtOffset(new Vector2Int(world.Dimensions.x, -1), Vector2Int.left);

		// Top-right
		CopyTileFromTileAtOffset(new Vector2Int(world.Dimensions.x, world.Dimensions.y), Vector2Int.down);

		// Top-left
		CopyTileFromTileAtOffset(new Vector2Int(-1, world.Dimensions.y), Vector2Int.down);
	}

	/// <summary>
	/// Corners must be copied after the walls, because each reads an already placed wall tile. With
	/// W and H as the dimensions, bottom-left (-1,-1) copies (-1,0), bottom-right (W,-1) copies
	/// (W-1,-1), top-right (W,H) copies (W,H-1) and top-left (-1,H) copies (-1,H-1). An empty
	/// source leaves the corner empty.
	/// </summary>
	private void CopyTileFromTileAtOffset(Vector2Int destination, Vector2Int offset)
	{
		TileBase tile = this.Tilemap.GetTile((destination + offset).ToVector3Int());
		this.Tilemap.SetTile(destination.ToVector3Int(), tile);
	}

	public void Clear()
	{
		// Stamps from the previous populate are destroyed before the list is replaced with an
		// empty one.
		if (this.stamps != null)
		{
			foreach (GameObject stamp in this.stamps)
			{
				Destroy(stamp);
			}
		}
		
		this.stamps = new List<GameObject>();

		this.Tilemap.ClearAllTiles();

		// The fog tilemap is wiped only when one is assigned.
		if (this.fogTilemap != null)
		{
			this.fogTilemap.ClearAllTiles();
		}
	}

	/// <summary>
	/// Gets the worldmap path tile group for the given biome ID.
	/// </summary>
	/// <returns>The worldmap path tile group for biome ID.</returns>
	/// <param name="biomeID">Biome ID.</param>
	private WorldmapPathTileGroup GetWorldmapPathTileGroupForBiomeID(BiomeID biomeID)
	{
		// Each listed biome maps to its inspector tile group; any other value falls back to the
		// foothills group.
		switch (biomeID)
		{
			case BiomeID.Foothills:
				return this.foothillsMapTiles;

			case BiomeID.Forest:
				return this.forestMapTiles;

			case BiomeID.Swamp:
				return this.swampMapTiles;

			case BiomeID.Desert:
				return this.desertMapTiles;

			case BiomeID.Mountains:
				return this.mountainsMapTiles;

			case BiomeID.OutOfBounds:
				return this.outOfBoundsTiles;
		}

		// Default is the foothils just in case 
		return this.foothillsMapTiles;
	}
}
