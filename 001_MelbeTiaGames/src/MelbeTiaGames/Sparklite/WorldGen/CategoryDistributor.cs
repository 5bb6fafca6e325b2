using System;
using System.Collections.Generic;
using MelbeTiaGames.Tools;
using UnityEngine;

namespace MelbeTiaGames.Sparklite.WorldGen
{
	/// <summary>
	/// Distributes <see cref="RoomInfo.Category"/>s to the rooms in the level.
	/// We can use this to test different distro setups.
	/// </summary>
	public class CategoryDistributor
	{
		/// <summary>
		/// The first routine that runs to set basic categories.
		/// Most rooms will have a category set (like Digsites, Minigames, Shopkeeper Huts)
		/// when this method returns.
		/// 
		/// If you don't want to use advanced rooms, call this and <see cref="Content.ContentPackagePicker"/>
		/// and you should be on your way.
		/// </summary>
		/// <param name="roomGrid">Room grid.</param>
		/// <param name="rng">Rng.</param>
		public void AddInitialCategories(RoomGridBlueprint roomGrid, System.Random rng)
		{
			// Order matters: every later step selects rooms by the category set earlier, so
			// categories must be reset first, foyers claimed before dead ends become events, and
			// the landing zone picked only from the passthroughs left over.
			CategoryDistributor.InitializeCategories(roomGrid);
			CategoryDistributor.AssignFoyers(roomGrid);
			// AssignEvents and AssignLandingZone consume rng in this order; reordering them
			// changes the generated world for the same seed.
			CategoryDistributor.AssignEvents(roomGrid, rng);
			CategoryDistributor.AssignLandingZone(roomGrid, rng);

			// At the very end, remaining rooms are passthroughs
		}

		/// <summary>
		/// Adds advanced level generation system for art team testing.
		/// These categories should ideally have a big impact on world design/creation.
		/// </summary>
		/// <param name="roomGrid">Room grid.</param>
		/// <param name="forceMinigameInFoothills">If set to <c>true</c> force minigame in foothills -- for testing.</param>
		/// <param name="rng">Rng.</param>
		public void AddAdvancedCategoriesToRoomGrid(RoomGridBlueprint roomGrid, bool forceMinigameInFoothills, System.Random rng)
		{
			// Digsites and shrines must run before AssignHardPassthroughs, because they can turn
			// an Event into something else, and only rooms still next to an Event become
			// PassthroughHard.
			CategoryDistributor.AssignDigsites(roomGrid, rng);
			CategoryDistributor.AssignShrines(roomGrid, rng);
			CategoryDistributor.AssignHardPassthroughs(roomGrid);
			// Cave holes are picked from rooms still Passthrough, so they run after hard
			// passthroughs have been marked; PassthroughHard rooms are not eligible.
			CategoryDistributor.AssignCaveHoleCategories(roomGrid, rng);

			List<BiomeID> allBiomes = roomGrid.GetBiomeIDsInGrid();
			// Both branches assign Foothills when forced, so this initial value only matters as
			// the default.
			BiomeID minigameBiomeID = BiomeID.Foothills;
			if (forceMinigameInFoothills)
			{
				minigameBiomeID = BiomeID.Foothills;
			}
			else
			{
				// Drawn from every biome in the grid; if that biome has no Event rooms left,
				// SwapEventWithCategory places no minigame and does not throw.
				minigameBiomeID = allBiomes.GetRandomElement(rng);
			}

			// For now, 1 minigame in a random biome
			CategoryDistributor.SwapEventWithCategory(
				roomGrid, minigameBiomeID, 1, RoomInfo.Category.Minigame, rng);

			// The minigame is placed before mine entrances, so a minigame room is never later
			// overwritten by a mine entrance (both draw from Event rooms only).
			foreach (var biome in allBiomes)
			{
				// Picks uniformly from six slots: 0 entrances one time in six, 1 four times in
				// six, 2 one time in six. Fewer Event rooms than requested yields fewer entrances.
				int numMineEntrances = new int[] { 0, 1, 1, 1, 1, 2 }.GetRandomElement(rng);
				if (numMineEntrances > 0)
				{
					CategoryDistributor.SwapEventWithCategory(
						roomGrid, biome, numMineEntrances, RoomInfo.Category.MineEntrance, rng);
				}
			}
		}

		/// <summary>
		/// Some categories are set in the blueprints (like walls and empty rooms)
		/// so we just need to initialize the ReferenceCategory for those.
		/// </summary>
		/// <param name="roomGrid">Room grid.</param>
		private static void InitializeCategories(RoomGridBlueprint roomGrid)
		{
			for (int y = 0; y < roomGrid.Dimensions.y; ++y)
			{
				for (int x = 0; x < roomGrid.Dimensions.x; ++x)
				{
					var localCoordinate = new Vector2Int(x, y);
					var blueprint = roomGrid.GetBlueprintByLocalCoordinate(localCoordinate);
					var category = RoomInfo.Category.Null;
					// Out-of-bounds cells stay Null regardless of their exits, so no later search
					// that filters on Passthrough or Event can select them.
					if (blueprint.BiomeID == BiomeID.OutOfBounds)
					{
						category = RoomInfo.Category.Null;
					}
					else
					{
						// Some categories are set in the room blueprint (like empty, two exits, etc)
						if (blueprint.ExitsForReal == RoomWalls.None)
						{
							category = RoomInfo.Category.Empty;
						}
						else
						{
							category = RoomInfo.Category.Passthrough;
						}
					}

					blueprint.Category = category;
					// The blueprint is written back after editing, so the change persists only
					// through this setter.
					roomGrid.SetRoomBlueprintAtCoordinate(blueprint, localCoordinate);

					var caveBlueprint = roomGrid.GetCaveBlueprintForRoomByLocalCoordinate(localCoordinate);
					// Every cave room is reset to Null here; AssignCaveHoleCategories later marks
					// only the chosen ones.
					caveBlueprint.Category = RoomInfo.Category.Null;
					roomGrid.SetCaveRoomBlueprintAtCoordinate(caveBlueprint, localCoordinate);
				}
			}
		}

		/// <summary>
		/// Finds all doorways between dfferent biomes and marks them as exits (Foyers)
		/// </summary>
		/// <param name="roomGrid">Room grid.</param>
		private static void AssignFoyers(RoomGridBlueprint roomGrid)
		{
			// Matches only two-way doorways: both sides must have the shared wall open, and the
			// two rooms must lie in different biomes.
			var foyerWalls = RoomGridBlueprintSearcher.GetNeighborsMatchingCriteria(
				roomGrid, (a, b, w) => a.BiomeID != b.BiomeID && a.ExitsForReal.IsSet(w) && b.ExitsForReal.IsSet(RoomWallsUtilities.GetOpposite(w)));

			foreach (var wall in foyerWalls)
			{
				// Make this wall an exit
				var blueprint = roomGrid.GetBlueprintByLocalCoordinate(wall.Cell);
				var newBlueprint = new RoomBlueprint(blueprint);
				// The category names the biome on the other side of the wall. A room bordering two
				// other biomes is written once per wall, so the last wall visited wins.
				newBlueprint.Category = CategoryDistributor.CalculateFoyerCategoryForCell(wall);
				roomGrid.SetRoomBlueprintAtCoordinate(newBlueprint, wall.Cell);
			}
		}

		private static void AssignDigsites(RoomGridBlueprint roomGrid, System.Random rng)
		{
			// We need at least 1 digsite in every biome
			var biomeIDs = roomGrid.GetBiomeIDsInGrid();
			foreach (var biome in biomeIDs)
			{
				// First create a list of all event rooms in this biome
				var cells = RoomGridBlueprintSearcher.GetCellsMatchingCriteria(
					roomGrid, r => r.BiomeID == biome && r.Category == RoomInfo.Category.Event && r.DistanceToLandingZone >= 3);

				// There was no event in this biome, so maybe try to convert a Passthrough room?
				if (cells.Count == 0)
				{
					// First create a list of all passthrough rooms in this biome
					cells = RoomGridBlueprintSearcher.GetCellsMatchingCriteria(
					roomGrid, r => r.BiomeID == biome && r.Category == RoomInfo.Category.Passthrough && r.DistanceToLandingZone >= 3);

					// If there are no passthroughs, we have a problem.
					if (cells.Count == 0)
					{
						// Throwing is deliberate: the caller is expected to catch this and
						// regenerate the world rather than ship a biome without a digsite.
						throw new InvalidOperationException(
						string.Format(
							"CategoryDistributor could not find a valid Event or Passthrough room for Digsite in Biome {0}. ",
							biome) +
						"This is a deal-breaker for world gen. Regenerating.");
					}
				}

				// Now pick a random room from these
				var cell = cells.GetRandomElement(rng);
				var blueprint = roomGrid.GetBlueprintByLocalCoordinate(cell);
				// Preferring Event rooms keeps passthrough routes intact; a passthrough is
				// converted only when the biome has no qualifying event at distance 3 or more from
				// the landing zone.
				blueprint.Category = RoomInfo.Category.Digsite;
				roomGrid.SetRoomBlueprintAtCoordinate(blueprint, cell);
			}
		}

		private static void AssignEvents(RoomGridBlueprint roomGrid, System.Random rng)
		{
			// Assign all rooms with a single exit (dead-ends) to be event
			var deadEndCells = RoomGridBlueprintSearcher.GetCellsMatchingCriteria(roomGrid, r => r.Category == RoomInfo.Category.Passthrough && RoomWallsUtilities.IsDeadEnd(r.ExitsForReal));
			foreach (var cell in deadEndCells)
			{
				var blueprint = roomGrid.GetBlueprintByLocalCoordinate(cell);
				blueprint.Category = RoomInfo.Category.Event;
				roomGrid.SetRoomBlueprintAtCoordinate(blueprint, cell);
			}

			// Convert some desert passthrough rooms to events
			var desertPassthroughs = RoomGridBlueprintSearcher.GetCellsMatchingCriteria(roomGrid, r => r.BiomeID == BiomeID.Desert && r.Category == RoomInfo.Category.Passthrough);
			// Shuffling first means that taking the first N entries picks a random subset without
			// repeats.
			desertPassthroughs.Shuffle(rng);
			// Random.Next excludes the upper bound: with 5 desert passthroughs the bound is
			// ceil(2.5) = 3, giving 0 to 2 events. With 0 or 1 passthroughs the bound is 0 or 1,
			// so no events are added.
			int numEventsInDesert = rng.Next(
				0,
				Mathf.CeilToInt(0.5f * desertPassthroughs.Count));
			for (int i = 0; i < numEventsInDesert; i++)
			{
				var blueprint = roomGrid.GetBlueprintByLocalCoordinate(desertPassthroughs[i]);
				blueprint.Category = RoomInfo.Category.Event;
				roomGrid.SetRoomBlueprintAtCoordinate(blueprint, desertPassthroughs[i]);
			}
		}

		private static void AssignHardPassthroughs(RoomGridBlueprint roomGrid)
		{
			// Find passthroughs that have events on them and cast them to be PassthroughHards
			var hardCells = RoomGridBlueprintSearcher.GetNeighborsMatchingCriteria(
				roomGrid,
				(a, b, w) => b.Category == RoomInfo.Category.Event && a.BiomeID == b.BiomeID && a.ExitsForReal.IsSet(w) && b.ExitsForReal.IsSet(RoomWallsUtilities.GetOpposite(w)));

			foreach (var wall in hardCells)
			{
				var blueprint = roomGrid.GetBlueprintByLocalCoordinate(wall.Cell);
				// The check is repeated because GetNeighborsMatchingCriteria does not filter on
				// a's category; desert rooms are excluded so that the desert events added earlier
				// don't harden their neighbours.
				if (blueprint.Category == RoomInfo.Category.Passthrough && blueprint.BiomeID != BiomeID.Desert)
				{
					blueprint.Category = RoomInfo.Category.PassthroughHard;
					roomGrid.SetRoomBlueprintAtCoordinate(blueprint, wall.Cell);
				}
			}
		}

		private static void AssignShrines(RoomGridBlueprint roomGrid, System.Random rng)
		{
			// Place a shrine in each biome
			var biomeIDs = roomGrid.GetBiomeIDsInGrid();
			foreach (var biome in biomeIDs)
			{
				// First create a list of all event rooms in this biome
				var cells = RoomGridBlueprintSearcher.GetCellsMatchingCriteria(
					roomGrid, r => r.BiomeID == biome && r.Category == RoomInfo.Category.Event && r.DistanceToLandingZone >= 3);

				// There was no event in this biome, so maybe try to convert a Passthrough room?
				if (cells.Count == 0)
				{
					// First create a list of all passthrough rooms in this biome
					cells = RoomGridBlueprintSearcher.GetCellsMatchingCriteria(
					roomGrid, r => r.BiomeID == biome && r.Category == RoomInfo.Category.Passthrough && r.DistanceToLandingZone >= 3);

					// If there are no passthroughs, we have a problem.
					if (cells.Count == 0)
					{
						throw new InvalidOperationException(
						string.Format(
							"CategoryDistributor could not find a valid Event or Passthrough room for Shrine in Biome {0}. ", biome) +
						"This is a deal-breaker for world gen. Regenerating.");
					}
				}

				// Now pick a random room from these
				var cell = cells.GetRandomElement(rng);
				var blueprint = roomGrid.GetBlueprintByLocalCoordinate(cell);
				blueprint.Category = RoomInfo.Category.Shrine;
				roomGrid.SetRoomBlueprintAtCoordinate(blueprint, cell);
			}
		}

		/// <summary>
		/// Places the landing zone in the last Passthrough slot. I guess in future maybe this could
		/// be done in the second phase? It's a weird one
		/// </summary>
		/// <param name="roomGrid">Room grid.</param>
		/// <param name="rng">Rng.</param>
		private static void AssignLandingZone(RoomGridBlueprint roomGrid, System.Random rng)
		{
			// Landing zone must be in a room in the Foothills
			// It needs an unlocked way to go North
			// It can't be such that removing the Landing Zone from lconsideration
			// splits the grid in two non-connected groups
			// Sadly, the last condition is going to be trickier
			// For today, we just make sure the north is open
			var landingZoneCells = RoomGridBlueprintSearcher.GetCellsMatchingCriteria(
				roomGrid,
				r => r.BiomeID == BiomeID.Foothills && r.Category == RoomInfo.Category.Passthrough && r.ExitsForReal.IsSet(RoomWalls.North));

			if (landingZoneCells.Count == 0)
			{
				// Like the digsite and shrine failures, this aborts the whole pass so the caller
				// can regenerate.
				throw new InvalidOperationException(
					string.Format(
						"Could not find a valid starting room for the Landing Zone. World must be regenerated, or we need to loosen the criteria for the landing zone (make all Exits optional, for example)."));
			}

			var cell = landingZoneCells.GetRandomElement(rng);
			var blueprint = roomGrid.GetBlueprintByLocalCoordinate(cell);
			const RoomInfo.Category category = RoomInfo.Category.LandingZone;
			blueprint.Category = category;
			roomGrid.SetRoomBlueprintAtCoordinate(blueprint, cell);
		}

		private static void Assign2x2s(RoomGridBlueprint roomGrid, System.Random rng)
		{
			var foothillSuper2x2s = RoomGridBlueprintSearcher.Get2x2sMatchingCriteria(
				roomGrid, (bl, br, tl, tr) => {
					// All four cells must be Foothills passthroughs, and the internal walls must
					// be open pairwise so the four rooms form one connected 2x2 block.
					return bl.BiomeID == BiomeID.Foothills &&
							bl.BiomeID == br.BiomeID &&
							bl.BiomeID == tl.BiomeID &&
							bl.BiomeID == tr.BiomeID &&
							bl.Category == RoomInfo.Category.Passthrough &&
							br.Category == RoomInfo.Category.Passthrough &&
							tl.Category == RoomInfo.Category.Passthrough &&
							tr.Category == RoomInfo.Category.Passthrough &&
							bl.ExitsForReal.IsSet(RoomWalls.North) &&
							bl.ExitsForReal.IsSet(RoomWalls.East) &&
							br.ExitsForReal.IsSet(RoomWalls.North) &&
							br.ExitsForReal.IsSet(RoomWalls.West) &&
							tl.ExitsForReal.IsSet(RoomWalls.East) &&
							tl.ExitsForReal.IsSet(RoomWalls.South) &&
							tr.ExitsForReal.IsSet(RoomWalls.South) &&
							tr.ExitsForReal.IsSet(RoomWalls.West);
				}
			);

			// No matching block is not an error; the grid is simply left unchanged.
			if (foothillSuper2x2s.Count <= 0)
			{
				return;
			}

			var bottomLeft = foothillSuper2x2s.GetRandomElement(rng);
			// The searcher's result is the bottom-left cell, with y growing upward, so the other
			// three cells are offsets of (0,1), (1,1) and (1,0).
			Vector2Int topLeft = bottomLeft + Vector2Int.up;
			Vector2Int topRight = bottomLeft + new Vector2Int(1, 1);
			Vector2Int bottomRight = bottomLeft + Vector2Int.right;
			BulkRoomAddress[] addresses = new BulkRoomAddress[]
			{
				new BulkRoomAddress()
				{
					Coordinate = bottomLeft,
					Category = RoomInfo.Category.Super_2x2BL,
				},
				new BulkRoomAddress()
				{
					Coordinate = bottomRight,
					Category = RoomInfo.Category.Super_2x2BR,
				},
				new BulkRoomAddress()
				{
					Coordinate = topLeft,
					Category = RoomInfo.Category.Super_2x2TL,
				},
				new BulkRoomAddress()
				{
					Coordinate = topRight,
					Category = RoomInfo.Category.Super_2x2TR,
				}
			};
			SetRoomsToRoomGrid(roomGrid, addresses);
		}

		private static void Assign1x2s(RoomGridBlueprint roomGrid, System.Random rng)
		{
			var foothillSuper1x2s = RoomGridBlueprintSearcher.GetNeighborsMatchingCriteria(
				roomGrid, (a, b, w) =>
				{
					return a.BiomeID == BiomeID.Foothills &&
					a.BiomeID == b.BiomeID &&
					a.Category == RoomInfo.Category.Passthrough &&
					b.Category == RoomInfo.Category.Passthrough &&
					w == RoomWalls.North;
				}
			);

			if (foothillSuper1x2s.Count <= 0)
			{
				return;
			}

			var supercell = foothillSuper1x2s.GetRandomElement(rng);
			BulkRoomAddress[] addresses = new BulkRoomAddress[]
			{
				new BulkRoomAddress()
				{
					Coordinate = supercell.Cell,
					Category = RoomInfo.Category.Super_1x2_S,
				},
				new BulkRoomAddress()
				{
					Coordinate = supercell.DestinationCell,
					Category = RoomInfo.Category.Super_1x2_N,
				}
			};
			SetRoomsToRoomGrid(roomGrid, addresses);
		}

		private static void Assign2x1s(RoomGridBlueprint roomGrid, System.Random rng)
		{
			var foothillSuper2x1s = RoomGridBlueprintSearcher.GetNeighborsMatchingCriteria(
				roomGrid, (a, b, w) =>
				{
					return a.BiomeID == BiomeID.Foothills &&
					a.BiomeID == b.BiomeID &&
					a.Category == RoomInfo.Category.Passthrough &&
					b.Category == RoomInfo.Category.Passthrough &&
					w == RoomWalls.East;
				}
			);

			if (foothillSuper2x1s.Count <= 0)
			{
				return;
			}

			var supercell = foothillSuper2x1s.GetRandomElement(rng);
			BulkRoomAddress[] addresses = new BulkRoomAddress[]
			{
				new BulkRoomAddress()
				{
					Coordinate = supercell.Cell,
					Category = RoomInfo.Category.Super_2x1_L,
				},
				new BulkRoomAddress()
				{
					Coordinate = supercell.DestinationCell,
					Category = RoomInfo.Category.Super_2x1_R,
				}
			};
			SetRoomsToRoomGrid(roomGrid, addresses);
		}

		/// <summary>
		/// Pick 35% of our rooms to be cave holes
		/// </summary>
		private static void AssignCaveHoleCategories(RoomGridBlueprint roomGrid, System.Random rng)
		{
			// Fraction of eligible rooms, not a per-room chance: 20 passthroughs give round(7.0) =
			// 7 holes. Mathf.RoundToInt rounds halves to even, so 0.35 * 10 = 3.5 gives 4.
			const float chanceOfHole = 0.35f;

			// This comparison is kinda hacky, but we need to only find rooms that are in the cave
			// scroll grid that a hole can be in, so they're in a biomegrid room
			var possibleCaveHoleCells = RoomGridBlueprintSearcher.GetCellsMatchingCriteria(
				roomGrid, r => r.BiomeID != BiomeID.OutOfBounds && r.Category == RoomInfo.Category.Passthrough);

			possibleCaveHoleCells.Shuffle(rng);
			int numEntrances = Mathf.RoundToInt(possibleCaveHoleCells.Count * chanceOfHole);
			List<Vector2Int> chosenCaveHoleCells = new List<Vector2Int>();
			for (int i = 0; i < numEntrances; ++i)
			{
				chosenCaveHoleCells.Add(possibleCaveHoleCells[i]);
			}

			for (int i = 0; i < chosenCaveHoleCells.Count; ++i)
			{
				var caveCell = chosenCaveHoleCells[i];
				var caveBlueprint = roomGrid.GetCaveBlueprintForRoomByLocalCoordinate(caveCell);
				caveBlueprint.Category = RoomInfo.Category.CaveHoleEntrance;
				// Only the cave layer is changed; the surface room keeps its Passthrough category.
				roomGrid.SetCaveRoomBlueprintAtCoordinate(caveBlueprint, caveCell);
			}
		}

		private static void SwapEventWithCategory(
			RoomGridBlueprint roomGrid,
			BiomeID biomeID,
			int numRoomsToSwap,
			RoomInfo.Category categoryToSwapTo,
			System.Random rng)
		{
			// Zero or negative counts return early, before any rng use.
			if (numRoomsToSwap <= 0)
			{
				return;
			}

			var minigameBiomeEventCells = RoomGridBlueprintSearcher.GetCellsMatchingCriteria(
				roomGrid, r => r.BiomeID == biomeID && r.Category == RoomInfo.Category.Event);

			var addresses = new List<BulkRoomAddress>();

			// Pick rooms, then change them to the new category
			minigameBiomeEventCells.Shuffle(rng);
			// Clamped to the number of Event rooms available, so asking for more than exist swaps
			// all of them without throwing.
			for (int i = 0; i < numRoomsToSwap && i < minigameBiomeEventCells.Count; ++i)
			{
				var minigameCell = minigameBiomeEventCells[i];
				addresses.Add(new BulkRoomAddress()
				{
					Coordinate = minigameCell,
					Category = categoryToSwapTo
				});
			}

			SetRoomsToRoomGrid(roomGrid, addresses.ToArray());
		}

		private static void SetRoomsToRoomGrid(RoomGridBlueprint roomGrid, BulkRoomAddress[] addresses)
		{
			foreach (var address in addresses)
			{
				var localCoordinate = address.Coordinate;
				var roomBlueprint = roomGrid.GetBlueprintByLocalCoordinate(localCoordinate);
				roomBlueprint.Category = address.Category;
				roomGrid.SetRoomBlueprintAtCoordinate(roomBlueprint, localCoordinate);
			}
		}

		private static RoomInfo.Category CalculateFoyerCategoryForCell(RoomGridBlueprintSearcher.CellWall cellWall)
		{
			if (cellWall.DestinationBiome == BiomeID.Foothills)
			{
				return RoomInfo.Category.ExitToFoothills;
			}
			else if (cellWall.DestinationBiome == BiomeID.Forest)
			{
				return RoomInfo.Category.ExitToForest;
			}
			else if (cellWall.DestinationBiome == BiomeID.Swamp)
			{
				return RoomInfo.Category.ExitToSwamp;
			}
			else if (cellWall.DestinationBiome == BiomeID.Desert)
			{
				return RoomInfo.Category.ExitToDesert;
			}
			else if (cellWall.DestinationBiome == BiomeID.Mountains)
			{
				return RoomInfo.Category.ExitToMountains;
			}
			// Any destination biome not listed, OutOfBounds included, leaves the room as a plain
			// Passthrough.
			return RoomInfo.Category.Passthrough;
		}

		private void RandomlyChangeSomeCategories(
			RoomExits[] exits,
			RoomInfo.Category[] categories,
			int numRoomToPick,
			RoomInfo.Category categoryToChange,
			RoomInfo.Category desiredCategory)
		{
			int numRoomsChanged = 0;

			// Loops until numRoomToPick rooms change. If fewer non-closed rooms with
			// categoryToChange exist, it never ends. It uses UnityEngine.Random, not the seeded
			// rng.
			while (numRoomsChanged < numRoomToPick)
			{
				int randomIdx = UnityEngine.Random.Range(0, exits.Length);
				RoomExits pickedRoomExit = exits[randomIdx];
				RoomInfo.Category roomCategory = categories[randomIdx];
				if (!pickedRoomExit.Equals(RoomExits.Layouts.Closed) && roomCategory == categoryToChange)
				{
					categories[randomIdx] = desiredCategory;
					numRoomsChanged++;
				}
			}
		}

		private struct BulkRoomAddress
		{
			public Vector2Int Coordinate { get; set; }

			public RoomInfo.Category Category { get; set; }
		}
	}
}
