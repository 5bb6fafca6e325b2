namespace MelbeTiaGames.Sparklite.RoomEditor
{
	using MelbeTiaGames.Tools;
	using System;
	using System.Collections.Generic;
	using UnityEngine;
	using UnityEngine.Tilemaps;

	/// <summary>
	/// Utility for creating new rooms. Does not rely on the Room class at all, so that
	/// the creation of a room doesn't rely on the Room having been previously created.
	/// </summary>
	public class RoomCreator
	{
		private const int CurrentRoomVersion = 6;
		private static readonly string GameObjectContainerName = "GridGameObjects";
		private static readonly string GameplayGridContainerName = "GameplayGrid";

		private BiomeInfo biome;
		private TileBase groundHeightTile;

		/// <summary>
		/// A function that takes a room and upgrades it from a previous version to the next version.
		/// </summary>
		/// <param name="room">Room to upgrade.</param>
		public delegate void RoomUpgrader(Room room);

		/// <summary>
		/// Dictionary which maps from a room version number to the Upgrader for that version.
		/// </summary>
		public static readonly Dictionary<int, RoomUpgrader> UpgradeFunctions = new Dictionary<int, RoomUpgrader>()
		{
			{ 1, UpgradeRoomFromVersion1To2 },
			{ 2, UpgradeRoomFromVersion2To3 },
			{ 3, RoomUpgraderNestedPrefabs.UpgradeToVersion4 },
			{ 4, UpgradeRoomFromVersion4to5 },
			{ 5, UpgradeRoomFromVersion5to6 },
		};

		private class TilemapRendererConfig
		{
			public Material Material { get; set; }

			public int SortingLayerID { get; set; }

			public int SortingOrder { get; set; }
		}

		public RoomCreator(BiomeInfo biome, TileBase groundHeightTile)
		{
			this.biome = biome;
			this.groundHeightTile = groundHeightTile;
		}

		public static bool UpgradeRoomToLatestVersion(Room room)
		{
			var roomVersion = GetRoomVersion(room);
			if (roomVersion == 0)
			{
				return false;
			}

			const int DanceFloor = 10;
			int danceFloor = 0;
			bool wasUpgraded = false;
			while (roomVersion < CurrentRoomVersion)
			{
				if (!UpgradeFunctions.ContainsKey(roomVersion))
				{
					break;
				}

				UpgradeFunctions[roomVersion].Invoke(room);
				wasUpgraded = true;

				++danceFloor;
				if (danceFloor >= DanceFloor)
				{
					break;
				}

				roomVersion = GetRoomVersion(room);
			}

			WarnForUncompiledExitObjects(room);

			return wasUpgraded;
		}

		private static void UpgradeRoomFromVersion1To2(Room room)
		{
			AddPathTilemapsToMarkupMapGroup(room.OriginalMarkupMap);
		}

		private static void UpgradeRoomFromVersion2To3(Room room)
		{
			// GameplayGrid
			var grid = GetFirstChildOfRoom(room, "GameplayGrid");
			if (grid == null)
			{
				return;
			}

			room.GameplayGrid = grid.GetComponent<Grid>();

			// Move the GridGameObjects Tilemaps to be in the GameplayGrid
			var gameObjectsTilemap =
				CreateTilemapLayerAsChild(grid.transform, GameObjectContainerName);
			room.GridGameObjectsTilemap = gameObjectsTilemap;

			// Doodads were renamed to GameObjects
			var doodads = GetFirstChildOfRoom(room, "Doodads");
			if (doodads == null)
			{
				// Handcrafted rooms already used names "GameObjects" and wouldn't have "Doodads"
				doodads = GetFirstChildOfRoom(room, "GameObjects");
			}
			if (doodads != null)
			{
				var doodadsMoving = doodads.GetImmediateChildren();
				foreach (var child in doodadsMoving)
				{
					child.SetParent(gameObjectsTilemap.transform, false);
				}

				GameObject.DestroyImmediate(doodads.gameObject);
			}

			// Move enemies over to the GridGameObjects TileMap
			var enemiesContainer = GetFirstChildOfRoom(room, "Enemies");
			if (enemiesContainer != null)
			{
				var enemies = enemiesContainer.GetImmediateChildren();
				foreach (var child in enemies)
				{
					child.SetParent(gameObjectsTilemap.transform, false);
				}

				GameObject.DestroyImmediate(enemiesContainer.gameObject);
			}

			// Delete the mottling and decals
			var mottling = GetFirstChildOfRoom(room, "Mottling");
			if (mottling != null)
			{
				GameObject.DestroyImmediate(mottling.gameObject);
			}
			else
			{
				Debug.LogWarning("Expected to find Mottling container in Room. Either this room never had mottling, or" +
					" we mischaracterized this room as Version 2.");
			}

			var decals = GetFirstChildOfRoom(room, "Decals");
			if (decals != null)
			{
				GameObject.DestroyImmediate(decals.gameObject);
			}
			else
			{
				Debug.LogWarning("Expected to find Decals container in Room. Either this room never had mottling, or" +
					" we mischaracterized this room as Version 2.");
			}
		}

		private static void UpgradeRoomFromVersion4to5(Room room)
		{
			room.Version = 5;

			// Find all of the existing CompiledRoomObjectUsers on this Room
			var compiledRoomObjectUsers = room.gameObject.GetComponentsInChildren<CompiledRoomObjectUser>(true);
			List<UnityEngine.GameObject> compiledObjectsList = new List<GameObject>();
			foreach (var cobUser in compiledRoomObjectUsers)
			{
				compiledObjectsList.Add(cobUser.gameObject);
			}

			var exitSpecificObjects = room.ExitSpecificObjects;

			foreach (var cobUser in compiledObjectsList)
			{
				foreach (var entry in exitSpecificObjects)
				{
					if (entry.Objects.Contains(cobUser))
					{
						// Update the userable to have the exits from the group.
						cobUser.GetComponent<CompiledRoomObjectUser>().ConditionalExits = entry.RequiredExits;

						// Remove the used gameobject from the list so that the validation (in the Upgrade function) works.
						entry.Objects.Remove(cobUser);
						break;
					}
				}
			}
		}

		private static void UpgradeRoomFromVersion5to6(Room room)
        {
			// Only the version number changes.
			room.Version = 6;
        }

		private static void WarnForUncompiledExitObjects(Room room)
		{
			foreach (var objectsInExitGroup in room.ExitSpecificObjects)
			{
				foreach (var groupObject in objectsInExitGroup.Objects)
				{
				}
			}
		}

		public Room BuildRoom(string name, RoomExits userSpecifiedExits)
		{
			// Create the root container
			var roomGameObject = new GameObject(name);
			Room room = roomGameObject.AddComponent<Room>();
			room.Version = CurrentRoomVersion;

			var markup = AddMarkupMapGroupToRoom(room.transform);
			AddGameplayGridToRoom(room);
			var borderRules = biome.Borders;

			// Setup the base ground tilemap
			if (groundHeightTile != null)
			{
				FillBaseTilemap(room.SizeInTiles, borderRules, markup, groundHeightTile);
			}

			// Add walls for any existing exits
			AddHeightWallsForExitsToRoom(
				room.SizeInTiles,
				markup,
				borderRules,
				userSpecifiedExits,
				groundHeightTile);

			// Extract the TilemapRenderers & Tilemaps into raw-data versions
			room.CompiledMarkupMapGroup = CompiledMarkupMapGroup.ExtractFromMarkupMapComponent(markup);
			markup.gameObject.DestroyEditorSafe(false);

			// Add Doodads for the room's walls.
			AddDoodadWallsForExitsToRoom(room, userSpecifiedExits, biome.DoodadWallStampGroup);

			return room;
		}

		private static int GetRoomVersion(Room room)
		{
			// If room was serialized with a version, early-out and use it (unversioned rooms hold
			// the field's default, -1)
			if (room.Version > 0)
			{
				return room.Version;
			}

			// If there's not a MarkupMap, don't know how to deal with this at all.
			if (room.OriginalMarkupMap == null)
			{
				return 0;
			}

			var pathMarkup = room.OriginalMarkupMap.GetPathMarkupMapForExit(RoomWalls.North);

			// Version 1 of Room Format doesn't have path markup. We got there.
			if (pathMarkup == null)
			{
				return 1;
			}

			// Version 2 doesn't have a GameplayGrid, and we can check for that.
			var doodads = GetFirstChildOfRoom(room, "Doodads");
			if (doodads == null)
			{
				// Handcrafted rooms already used names "GameObjects" and wouldn't have "Doodads"
				doodads = GetFirstChildOfRoom(room, "GameObjects");
			}
			if (doodads != null)
			{
				var tilemap = doodads.GetComponent<Tilemap>();
				if (tilemap != null)
				{
					return 2;
				}
			}

			// Version 3 didn't use nested prefabs.
			if (room.Version < 0)
			{
				return 3;
			}

			return 0;
		}

		private static Transform GetFirstChildOfRoom(Room room, string childName)
		{
			var rootTransform = room.transform;
			foreach (var child in rootTransform.GetAllChildrenDepthFirst())
			{
				if (child == null)
				{
					// Exclude all null-destroyed GameObjects
					continue;
				}

				if (child.name == childName)
				{
					return child;
				}
			}

			return null;
		}

		/// <summary>
		/// Adds the MarkupMapGroup to the specified transform.
		///
		/// Markup Map Group is a special GameObject that holds directional sets of Tilemaps for
		/// defining where the player can move (a.k.a., the Path), as well as the 'Height' Markup
		/// to tell the player's Z estimate on sloped surfaces, and the different Surfaces a Player
		/// may encounter.
		/// </summary>
		/// <returns>The added <see cref="MarkupMapGroup"/>.</returns>
		/// <param name="transform">Transform to be parent of the MarkupMapGroup.</param>
		public static MarkupMapGroup AddMarkupMapGroupToRoom(Transform transform)
		{
			const string markupMapGroupName = "MarkupMapGroup";
			GameObject markupMapGroupGameObject = new GameObject(markupMapGroupName);
			Grid markupMapGroupGrid = markupMapGroupGameObject.AddComponent<Grid>();
			MarkupMapGroup markupMapGroup = markupMapGroupGameObject.AddComponent<MarkupMapGroup>();

			AddHeightMarkupTilemapsToMarkupMapGroup(markupMapGroup, markupMapGroupGameObject);
			AddSurfaceTilemapsToMarkupMapGroup(markupMapGroup);
			AddPathTilemapsToMarkupMapGroup(markupMapGroup);

			markupMapGroupGrid.cellSize = Consts.TileSize.ToVector3Int();
			markupMapGroupGameObject.transform.SetParent(transform, false);
			markupMapGroupGameObject.transform.localPosition = new Vector3(0f, 384f, 0f);

			return markupMapGroup;
		}

		private static void AddHeightMarkupTilemapsToMarkupMapGroup(
			MarkupMapGroup markup,
			GameObject markupMapGroupGameObject)
		{
			// Create a tilemap layer for each directional opening
			const int baseLayerSortOrder = 0;
			const int heightMarkupLayerSortOrder = 1;
			markup.SetHeightMarkupMapForExit(
				RoomWalls.None,
				CreateTilemapLayerAsChild(
					markupMapGroupGameObject.transform,
					"_Base",
					baseLayerSortOrder));
			markup.SetHeightMarkupMapForExit(
				RoomWalls.North,
				CreateTilemapLayerAsChild(
					markupMapGroupGameObject.transform,
					"_North",
					heightMarkupLayerSortOrder));
			markup.SetHeightMarkupMapForExit(
				RoomWalls.East,
				CreateTilemapLayerAsChild(
					markupMapGroupGameObject.transform,
					"_East",
					heightMarkupLayerSortOrder));
			markup.SetHeightMarkupMapForExit(
				RoomWalls.South,
				CreateTilemapLayerAsChild(
					markupMapGroupGameObject.transform,
					"_South",
					heightMarkupLayerSortOrder));
			markup.SetHeightMarkupMapForExit(
				RoomWalls.West,
				CreateTilemapLayerAsChild(
					markupMapGroupGameObject.transform,
					"_West",
					heightMarkupLayerSortOrder));
		}

		private static void AddSurfaceTilemapsToMarkupMapGroup(MarkupMapGroup markup)
		{
			// Add a layer for each directional opening--it'll be nested below the Height Walls layers.
			RoomCreator.AddSurfaceLayerToRoom(markup, RoomWalls.None, "Surface_Base", 2);
			RoomCreator.AddSurfaceLayerToRoom(markup, RoomWalls.North, "Surface_North", 2);
			RoomCreator.AddSurfaceLayerToRoom(markup, RoomWalls.East, "Surface_East", 2);
			RoomCreator.AddSurfaceLayerToRoom(markup, RoomWalls.South, "Surface_South", 2);
			RoomCreator.AddSurfaceLayerToRoom(markup, RoomWalls.West, "Surface_West", 2);
		}

		private static void AddPathTilemapsToMarkupMapGroup(MarkupMapGroup markup)
		{
			const int sortOrder = 2;
			RoomCreator.AddPathLayerToRoom(markup, RoomWalls.North, sortOrder);
			RoomCreator.AddPathLayerToRoom(markup, RoomWalls.East, sortOrder);
			RoomCreator.AddPathLayerToRoom(markup, RoomWalls.South, sortOrder);
			RoomCreator.AddPathLayerToRoom(markup, RoomWalls.West, sortOrder);
		}

		private static void AddSurfaceLayerToRoom(
			MarkupMapGroup markup,
			RoomWalls wall,
			string name,
			int sortingOrder)
		{
			var surfaceTilemap = CreateTilemapLayerAsChild(markup.GetHeightMarkupForExit(wall).transform, name, sortingOrder);
			markup.SetSurfaceTilesForExit(wall, surfaceTilemap);
		}

		private static void AddPathLayerToRoom(
			MarkupMapGroup markup,
			RoomWalls wall,
			int sortingOrder)
		{
			var pathName = "Path_" + wall.ToString();
			var tilemap = CreateTilemapLayerAsChild(markup.transform, pathName, sortingOrder);
			markup.SetPathTilesForExit(wall, tilemap);
		}

		private static Tilemap CreateTilemapLayerAsChild(Transform parent, string layerName, int sortingOrder)
		{
			return CreateTilemapLayerAsChild(
				parent,
				layerName,
				new TilemapRendererConfig { SortingOrder = sortingOrder });
		}

		private static Tilemap CreateTilemapLayerAsChild(Transform parent, string layerName, TilemapRendererConfig rendererConfig = null)
		{
			var tilemapChild = CreateTilemapLayer(layerName, rendererConfig);
			tilemapChild.transform.SetParent(parent, false);
			return tilemapChild;
		}

		private static Tilemap CreateTilemapLayer(string layerName, TilemapRendererConfig rendererConfig = null)
		{
			var layerObject = new GameObject(layerName);
			return AddTilemapToObject(layerObject, rendererConfig);
		}

		private static Tilemap AddTilemapToObject(GameObject target, TilemapRendererConfig rendererConfig = null)
		{
			Tilemap tilemap = target.AddComponent<Tilemap>();
			if (rendererConfig != null)
			{
				var rend = target.AddComponent<TilemapRenderer>();
				rend.sortingOrder = rendererConfig.SortingOrder;
				rend.sortingLayerID = rendererConfig.SortingLayerID;
				if (rendererConfig.Material != null)
				{
					rend.material = rendererConfig.Material;
				}
			}

			return tilemap;
		}

		private static void FillBaseTilemap(Vector2Int roomSizeInTiles, BiomeInfo.BorderRules borderRules, MarkupMapGroup markup, TileBase groundTile)
		{
			var baseHeightTilemap = markup.BaseHeightMarkupMap;

			// First we fill the entire block in with the basic 'wall thickness' tile.
			var baseWallBoundsInt = new BoundsInt(0, 0, borderRules.BorderHeight, roomSizeInTiles.x, roomSizeInTiles.y, 1);
			baseHeightTilemap.SetTilesBlockToSameTile(baseWallBoundsInt, groundTile);

			var innerTileBounds = borderRules.GetInnerBounds(roomSizeInTiles, 0);
			foreach (var tile in innerTileBounds.allPositionsWithin)
			{
				// Clear out any existing values (could happen if we're being called on
				// empty Rooms for the first time). That way the Tile Stamper doesn't get
				// super confused when reconciling tiles with the extended Lists.
				baseHeightTilemap.ClearTileAtAllDepths(tile.GetXY());
			}

			baseHeightTilemap.SetTilesBlockToSameTile(innerTileBounds, groundTile);

			// Carve out the exit holes into the walls
			foreach (RoomWalls wall in Enum.GetValues(typeof(RoomWalls)))
			{
				var exitHole = borderRules.CutoutOpeningForWallFromSize(roomSizeInTiles, 0, wall);
				SetHeightMarkupTilesInBlockToSameTile(baseHeightTilemap, exitHole, groundTile);
			}
		}

		/// <summary>
		/// Clears the area first with ClearTileAtAllDepths before assigning the Tiles.
		/// </summary>
		/// <param name="tilemap">Tilemap to operate on.</param>
		/// <param name="block">BoundsInt area to clear and set.</param>
		/// <param name="tile">Tile to set in all the positions.</param>
		private static void SetHeightMarkupTilesInBlockToSameTile(Tilemap tilemap, BoundsInt block, TileBase tile)
		{
			foreach (var tilePos in block.allPositionsWithin)
			{
				// Clear out any existing values (could happen if we're being called on
				// empty Rooms for the first time). That way the Tile Stamper doesn't get
				// super confused when reconciling tiles with the extended Lists.
				tilemap.ClearTileAtAllDepths(tilePos.GetXY());
			}

			tilemap.SetTilesBlockToSameTile(block, tile);
		}

		private void AddDoodadWallsForExitsToRoom(Room room, RoomExits exits, ObjectStampGroup stamps)
		{
			if (stamps == null)
			{
				// Could occur if the biome wasn't setup to use stamps, but without a way to know why
				// We're not explicitly calling this out but might be good to. Maybe let the biome
				// throw an exception if we go to use the null object.
				return;
			}

			foreach (RoomWalls wall in System.Enum.GetValues(typeof(RoomWalls)))
			{
				if (wall == RoomWalls.None || wall == RoomWalls.NotInGrid)
				{
					continue;
				}

				if (exits[wall] != RoomExitOpening.Open)
				{
					AddDooadadWallToRoom(room, stamps, wall);
				}
			}
		}

		private static void AddDooadadWallToRoom(
			Room room,
			ObjectStampGroup stampGroup,
			RoomWalls wall)
		{
			RoomExits wallExit = new RoomExits(RoomExits.Layouts.Any);
			wallExit[wall] = RoomExitOpening.Closed;

			var wallStampObject = UnityEngine.Object.Instantiate(stampGroup.gameObject);
			wallStampObject.name = wall.ToString() + "_" + stampGroup.name;
			var tileContainer = room.GridGameObjectsTilemap.transform;
			wallStampObject.transform.SetParent(tileContainer.transform);

			room.AddExitSpecificObjects_Editor(wallExit, new[] { wallStampObject });
		}

		private static void AddHeightWallsForExitsToRoom(
			Vector2Int roomSizeInTiles,
			MarkupMapGroup markup,
			BiomeInfo.BorderRules borderRules,
			RoomExits exits,
			TileBase groundHeightTile)
		{
			foreach (RoomWalls wall in System.Enum.GetValues(typeof(RoomWalls)))
			{
				if (wall == RoomWalls.None || wall == RoomWalls.NotInGrid)
				{
					continue;
				}

				if (exits[wall] != RoomExitOpening.Open)
				{
					var heightBlock = borderRules.CutoutOpeningForWallFromSize(
						roomSizeInTiles,
						borderRules.BorderHeight,
						wall);
					AddHeightWallToMarkup(
						markup,
						wall,
						heightBlock,
						groundHeightTile,
						exits[wall] == RoomExitOpening.Closed);
				}
			}
		}

		private static void AddHeightWallToMarkup(
			MarkupMapGroup markup,
			RoomWalls wall,
			BoundsInt heightBlock,
			TileBase groundHeightTile,
			bool addToBase = false)
		{
			Tilemap targetTilemap = null;
			if (addToBase)
			{
				targetTilemap = markup.BaseHeightMarkupMap;
			}
			else
			{
				targetTilemap = markup.GetHeightMarkupForExit(wall);
			}

			SetHeightMarkupTilesInBlockToSameTile(targetTilemap, heightBlock, groundHeightTile);
		}

		private GameObject AddGameplayGridToRoom(Room room)
		{
			var gridContainer = new GameObject(GameplayGridContainerName);
			var grid = gridContainer.AddComponent<Grid>();
			grid.cellSize = new Vector3(8, 8, 1);
			gridContainer.transform.SetParent(room.transform, false);

			// Save the grid in the Room so that we can hold onto it.
			room.GameplayGrid = grid;

			// Move it up by half a tile so that GameObjects are centered in tiles, instead of
			// sitting on the corner.
			gridContainer.transform.localPosition = new Vector3(4f, 4f, 0f);

			// Tilemap for GameObject-based Tiles
			var doodadTilemap =
				CreateTilemapLayerAsChild(grid.transform, GameObjectContainerName);
			room.GridGameObjectsTilemap = doodadTilemap;

			return gridContainer;
		}

		private static Tilemap AddSurfaceLayerChild(Transform parent, string layerName, SurfaceID surfaceID, int sortOrder)
		{
			var surfaceChild = CreateSurfaceTileLayer(layerName, surfaceID, sortOrder);
			surfaceChild.transform.SetParent(parent);
			return surfaceChild;
		}

		private static Tilemap CreateSurfaceTileLayer(string layerName, SurfaceID surfaceID, int sortOrder)
		{
			// Create obj, add tilemap, add SurfaceOverride.
			var surfaceLayer = new GameObject(layerName);
			var surfaceOverride = surfaceLayer.AddComponent<SurfaceOverride>();
			surfaceOverride.SurfaceID = surfaceID;

			var surfaceTilemap = AddTilemapToObject(
				surfaceLayer,
				new TilemapRendererConfig { SortingLayerID = -1243664721, SortingOrder = sortOrder });

			// CompositeCollider2D requires a Rigidbody2D with BodyType set to static, and the TilemapCollider2D
			// must be set to used by CompositeCollider2D.
			var surfaceRb2D = surfaceLayer.AddComponent<Rigidbody2D>();
			surfaceRb2D.bodyType = RigidbodyType2D.Static;
			var tileMapCollider2D = surfaceLayer.AddComponent<TilemapCollider2D>();
			tileMapCollider2D.isTrigger = true;
			var compositeCollider2D = surfaceLayer.AddComponent<CompositeCollider2D>();
			compositeCollider2D.isTrigger = true;

			return surfaceTilemap;
		}
	}
}
