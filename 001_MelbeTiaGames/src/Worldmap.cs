using UnityEngine;
using UnityEngine.Serialization;
using System.Collections.Generic;
using System.Linq;
using System;
using System.Collections;
using DG.Tweening;
using MelbeTiaGames.Tools;

/// <summary>
/// A visual representation of the overworld, including tiles for pathways, fog, etc.
/// </summary>
[RequireComponent(typeof(Grid))]
public class Worldmap : RBMonoBehaviour
{
	/// <summary>
	/// Tile size in pixels; HalfTileSize is 12 x 12 and is used to reach a cell's center.
	/// </summary>
	public static readonly Vector2Int TileSize = new Vector2Int(24, 24);
	public static readonly Vector2Int HalfTileSize = new Vector2Int(TileSize.x / 2, TileSize.y / 2);

	// The Cloud Tilemap is always 2 tiles bigger in width and height than the Worldmap Tilemap
	private static readonly Vector2Int CloudPadding = TileSize * 2;
	/// <summary>
	/// With 24-pixel tiles the padding is 48 x 48, so the half padding is 24 x 24, one tile of
	/// border on each side.
	/// </summary>
	private static readonly Vector2Int HalfCloudPadding = Vector2Int.RoundToInt((Vector2)CloudPadding * 0.5f); // Tilemap coordinate (0,0) has it's transform.pos at cell center.

	private Grid grid;

	#region Inspector Properties

	[NotNull]
	[SerializeField]
	private WorldmapTilemap worldmapTilemap;

	[NotNull]
	[SerializeField]
	private WorldmapClouds cloudTilemap;

	[SerializeField]
	[Tooltip("Reference to the minigame icon widget.")]
	private SpriteRenderer minigameIcon;

	[SerializeField]
	[Tooltip("Reference to the digsite icon widgets.")]
	[FormerlySerializedAs("digsiteStickerWidgets")]
	private BiomeStickerIcon[] stickerWidgets;

	[NotNull]
	[SerializeField]
	private Sprite digsiteCompletedStickerSprite;

	[NotNull]
	[SerializeField]
	private Sprite digsiteStickerSprite;
	#endregion

	/// <summary>
	/// Gets the size of the worldmap, in pixels.
	/// </summary>
	/// <value>The width.</value>
	public int Width
	{
		// Size in pixels is the tilemap's cell bounds, including its wall border, times the grid
		// cell size.
		get { return this.worldmapTilemap.Width * this.CellSize.x; }
	}

	/// <summary>
	/// Gets the height of the worldmap, in pixels.
	/// </summary>
	/// <value>The height.</value>
	public int Height
	{
		get { return this.worldmapTilemap.Height * this.CellSize.y; }
	}

	/// <summary>
	/// Gets the Worldmap grid cell size.
	/// </summary>
	public Vector2Int CellSize
	{
		// Cell size is truncated to whole pixels, so a fractional grid size would be rounded down.
		get { return new Vector2Int((int)this.Grid.cellSize.x, (int)this.Grid.cellSize.y); }
	}

	private Grid Grid
	{
		get
		{
			if (this.grid == null)
			{
				this.grid = this.GetExpectedComponent<Grid>();
			}

			return this.grid;
		}
	}

	public WorldBlueprint WorldBlueprint
	{
		get
		{
			// A missing blueprint gives WorldBlueprint.Empty, so callers never get null.
			if (this.worldBlueprint == null)
			{
				return WorldBlueprint.Empty;
			}

			return this.worldBlueprint;
		}

		private set
		{
			this.worldBlueprint = value;
		}
	}

	private WorldBlueprint worldBlueprint;

	public void SetWorldBlueprint(WorldBlueprint worldBlueprint, WorldExploration exploration)
	{
		this.WorldBlueprint = worldBlueprint;

		// Populate the Worldmap
		this.worldmapTilemap.PopulateForWorld(this.WorldBlueprint, exploration);

		// We only want to show the cloud cover for areas we've explored
		HashSet<WorldmapCoordinate> visibleCoordinates = new HashSet<WorldmapCoordinate>();

		// Explored and known-but-unseen rooms both clear the clouds; only rooms absent from
		// exploration, or with another status, stay covered.
		foreach (KeyValuePair<WorldmapCoordinate, RoomExplorationStatus> kvEntry in exploration)
		{
			if (kvEntry.Value == RoomExplorationStatus.Explored || kvEntry.Value == RoomExplorationStatus.KnownButUnseen)
			{
				visibleCoordinates.Add(kvEntry.Key);
			}
		}

		this.cloudTilemap.SetVisbileCoordinates(this.WorldBlueprint.Dimensions, visibleCoordinates);
	}

	public void SetAllBiomeStickersShown(RoomInfo.Category category, bool shown, bool skipTransition = false)
	{
		this.StartCoroutine(this.ShowAllStickersOverTime(category, shown, skipTransition));
	}

	private IEnumerator ShowAllStickersOverTime(RoomInfo.Category category, bool shown, bool skipTransition)
	{
		if (!skipTransition)
		{
			// Stickers appear in order from easiest to hardest biome, 0.3 seconds after the call
			// and then 0.1 seconds apart, on realtime so pausing does not stop them.
			yield return new WaitForSecondsRealtime(.3f);
		}

		List<BiomeID> biomes = this.WorldBlueprint.WorldGrid.GetBiomeIDsInGrid();
		biomes.Sort(BiomeIDUtilities.SortBiomesByDifficult);

		foreach (BiomeID biome in biomes)
		{
			this.SetDigsiteStickerShown(category, shown, biome, skipTransition);

			if (!skipTransition)
			{
				yield return new WaitForSecondsRealtime(.1f);
			}
		}
	}

	public void SetDigsiteStickerShown(RoomInfo.Category category, bool shown, BiomeID biome, bool skipTransition = false)
	{
		// A biome and category pair with no configured widget is ignored.
		BiomeStickerIcon digsiteIcon = this.stickerWidgets.FirstOrDefault(i => i.Biome == biome && i.Category == category);
		if (digsiteIcon == null)
		{
			return;
		}

		if (this.WorldBlueprint.DoesBiomeContainRoomCateogry(biome, category))
		{
			digsiteIcon.SpriteRenderer.gameObject.SetActive(shown);

			Vector2Int pos = this.GetWorldmapPositionForRoomCategory(biome, category);
			// The helper adds the half padding for tilemap coordinates; the sticker is positioned
			// in the worldmap's local space, so it is taken back off.
			pos -= Worldmap.HalfCloudPadding; // Because pos refers to the TILEMAP position, we need to subtract the HalfCloudPadding to account for difference in tilemap coordinate.

			digsiteIcon.SpriteRenderer.transform.localPosition = pos.ToVector3Int();

			if (!skipTransition)
			{
				// Show
				digsiteIcon.SpriteRenderer.transform.localScale = Vector3.zero;
				// Stickers pop in from zero scale with a strong overshoot over 0.3 seconds of
				// unscaled time.
				digsiteIcon.SpriteRenderer.transform.DOScale(Vector3.one, .3f).SetEase(Ease.OutBack, overshoot: 6).SetUpdate(true);
			}
		}
		else
		{
			// This category doesn't appear in this world
			digsiteIcon.SpriteRenderer.gameObject.SetActive(false);
		}			
	}

	public void SetDigsiteCompleted(bool isCompleted, BiomeID digsiteBiome)
	{
		// First throws if no digsite widget is configured for this biome, unlike
		// SetDigsiteStickerShown.
		this.stickerWidgets.First(i => i.Biome == digsiteBiome && i.Category == RoomInfo.Category.Digsite).SpriteRenderer.sprite = (isCompleted) ? this.digsiteCompletedStickerSprite : this.digsiteStickerSprite;
	}

	/// <summary>
	/// Returns the Worldmap position of the center of Category for biome, accounting for worldmap padding.
	/// </summary>
	/// <returns> The worldmap position for room category.</returns>
	/// <param name="biomeID">Biome ID.</param>
	/// <param name="category">Category.</param>
	public Vector2Int GetWorldmapPositionForRoomCategory(BiomeID biomeID, RoomInfo.Category category)
	{
		// Example: cell (2,3) with 24-pixel cells gives (48,72), the center is at (60,84), and
		// adding the padding gives (84,108).
		Vector2Int randomCell = this.WorldBlueprint.GetCellForCategoryInBiome(biomeID, category);
		Vector2Int worldmapPosition = Vector2Int.Scale(randomCell, this.CellSize);

		// Convert to the middle of the cell
		Vector2Int offset = Worldmap.HalfTileSize;

		Vector2Int centeredResult = worldmapPosition + offset;

		return centeredResult + Worldmap.HalfCloudPadding;
	}

	/// <summary>
	/// Gets the worldmap position for given worldmap coordinate, accounting for worldmap padding.
	/// </summary>
	/// <returns>The worldmap position.</returns>
	/// <param name="coordinate">Coordinate.</param>
	public Vector2Int GetWorldmapPositionForWorldmapCoordinate(Vector2Int coordinate)
	{
		// Unlike the room-category version, this gives the cell's corner rather than its center.
		Vector2Int position = Vector2Int.Scale(coordinate, this.CellSize);
		return position + Worldmap.HalfCloudPadding;
	}

	public class WorldExploration : Dictionary<WorldmapCoordinate, RoomExplorationStatus>
	{
	}

	[Serializable]
	private class BiomeStickerIcon
	{
		[SerializeField]
		private RoomInfo.Category category;

		[SerializeField]
		private BiomeID biome;

		[SerializeField]
		private SpriteRenderer spriteRenderer;

		public RoomInfo.Category Category
		{
			get { return this.category; }
		}

		public BiomeID Biome
		{
			get { return this.biome; }
		}

		public SpriteRenderer SpriteRenderer
		{
			get { return this.spriteRenderer; }
		}
	}
}
