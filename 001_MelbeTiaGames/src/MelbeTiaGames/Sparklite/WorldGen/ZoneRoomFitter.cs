using System;
using System.Collections.Generic;
using MelbeTiaGames.Tools;
using UnityEngine;

namespace MelbeTiaGames.Sparklite.WorldGen
{
	/// <summary>
	/// Responsible for filling a Geometry Zone with Rooms. Given a RoomLibrary, needs to pick Rooms that 
	/// logically can fit within the given Zone (BlueprintPalette), and then assign those Rooms to the Blueprint
	/// so that it doesn't need any more decision making capability.
	/// </summary>
	public class ZoneRoomFitter
	{
		private RoomInfoLibrary roomLibrary;

        /// <summary>
        /// Initializes a new instance of the <see cref="ZoneRoomFitter"/> class.
        /// </summary>
        /// <param name="roomLibrary">Room library.</param>
        public ZoneRoomFitter(RoomInfoLibrary roomLibrary)
		{
			// Every fitting call reads roomLibrary.AllRooms, so a null library is refused up
			// front.
			if (roomLibrary == null)
			{
                var exceptionMessage = string.Format("ZoneRoomFitter ctor received null RoomLibrary. Fitter requires a valid RoomLibrary.");
				throw new ArgumentNullException("roomLibrary", exceptionMessage);
			}

			this.roomLibrary = roomLibrary;
		}

		/// <summary>
		/// Fits Rooms with appropriate RoomInfo into all positions within the BlueprintPalette.
		/// </summary>
		/// <returns>A fully populated Blueprint Palette.</returns>
		/// <param name="roomGrid">The RoomGrid Blueprint that we are trying ot populate with data.</param>
		/// <param name="rng">Random number generator for all randomness.</param>
		public RoomGridBlueprint FitRoomsToZone(RoomGridBlueprint roomGrid, System.Random rng)
		{
			var fittedRooms = new List<RoomInfo>();
			var roomCavePairs = new List<RoomCaveRoomInfoPair>();

			// Some blueprints require certain rooms to be used, which will place certain RoomInfos in the preFittedRooms structure.
			var preFittedRooms = new Dictionary<int, RoomInfo>();

			for (int i = 0; i < roomGrid.NumRooms; i++)
			{
				RoomInfo fittedRoom = null;

				// Make sure we use the given fitted room for this index
				if (preFittedRooms.ContainsKey(i))
				{
					// A slot claimed earlier as a required neighbor skips all criteria checks and
					// uses the claimed room as is.
					fittedRoom = preFittedRooms[i];
				}
				else
				{
					var roomBlueprint = roomGrid.GetBlueprintForRoomByIndex(i);
					var fittingCriteria = new RoomFittingCriteria();
					fittingCriteria.DesiredBiome = roomBlueprint.BiomeID;
					fittingCriteria.DesiredCategory = roomBlueprint.Category;
					fittingCriteria.DesiredOpenings = roomBlueprint.ExitsForReal;
					fittingCriteria.DesiredPOITags = roomBlueprint.PointOfInterestTagsToSpawn;
					// The cave requirement comes from the grid, not the room blueprint. When it is
					// set, only rooms with a cave door can fit this slot.
					fittingCriteria.NeedsCaveDoor = roomGrid.DoesRoomAtIndexRequireCave(i);

					try
					{
						fittedRoom = GetBestRoomForCriteria(fittingCriteria, fittedRooms, rng);
					}
					catch (InvalidOperationException exception)
					{
                        var message = string.Format("Fitter could not find room for coordinate: [{0}]. \nException: [{1}]", GridMath.ConvertIndexToCoordinate(i, roomGrid.Dimensions.x), exception.Message);

						// Rethrow to bubble up the error to the caller.
						throw new InvalidOperationException(exception.Message);
					}
				}

				// Commit to the RoomInfo for this index.
				fittedRooms.Add(fittedRoom);

				// Now that we know which room we picked, we may have required neighbors that must be used
				if (fittedRoom != null && fittedRoom.RequiredNeighbors != null)
				{
					// Make sure to commit the required neighbors to the Prefitted Rooms list so we don't choose them later
					var roomCoord = GridMath.ConvertIndexToCoordinate(i, roomGrid.Dimensions);
					foreach (var requiredNeighbor in fittedRoom.RequiredNeighbors)
					{
						var neighborIndex = GridMath.ConvertCoordinateToIndex(
							                    roomCoord + requiredNeighbor.NeighborDirection,
							                    roomGrid.Dimensions.x);
						// The first room to claim a neighbor slot keeps it. Later claims on the
						// same index are ignored instead of throwing on a duplicate key.
						if (!preFittedRooms.ContainsKey(neighborIndex))
						{
							preFittedRooms.Add(neighborIndex, requiredNeighbor.NeighborRoomInfo);
						}
					}
				}

				// Fitting Cave outside room, if there was one defined.
				var roomCavePair = new RoomCaveRoomInfoPair();
				// One pair is added per grid index, in index order. AddRoomInfosIntoRoomGrid
				// depends on this to match pair i to blueprint i.
				roomCavePair.Room = fittedRoom;

				// Cave Room fitting
				RoomInfo caveRoom = null;
				if (fittedRoom != null && fittedRoom.EmbeddedRoom.RoomInfo != null)
				{
					// If the room itself has an embedded room, we can just set it
					if (fittedRoom.HasCaveDoor)
					{
                        var message = string.Format("ZoneRoomFitter found room [{0}] that needs a CaveHole that also has an EmbeddedRoom. This should not be allowed, and should be prevented by the Room Compiler. For now we will just take the embedded room.", fittedRoom.name);
					}

					caveRoom = fittedRoom.EmbeddedRoom.RoomInfo;
				}
				else
				{
					var caveBlueprint = roomGrid.GetCaveBlueprintForRoomByIndex(i);

					var caveFittingCriteria = new RoomFittingCriteria();
					caveFittingCriteria.DesiredBiome = caveBlueprint.BiomeID;
					caveFittingCriteria.DesiredCategory = fittedRoom != null && fittedRoom.MustUseCaveEntrance ? RoomInfo.Category.CaveHoleEntrance : caveBlueprint.Category;
					caveFittingCriteria.DesiredOpenings = caveBlueprint.ExitsForReal;

					// This must be false or we'll just get another CaveHole room. We want the final cave to be any non-CaveHole room.
					caveFittingCriteria.NeedsCaveDoor = false;

					try
					{
						caveRoom = GetBestRoomForCriteria(caveFittingCriteria, fittedRooms, rng);
						// The cave room is recorded so that uniqueness and usage counts also cover
						// caves.
						fittedRooms.Add(caveRoom);
					}
					catch (InvalidOperationException exception)
					{
                        var message = string.Format("Fitter could not find Cave room for coordinate: [{0}]. \nException: [{1}]", GridMath.ConvertIndexToCoordinate(i, roomGrid.Dimensions.x), exception.Message);

						// Rethrow to bubble up the error to the caller.
						throw new InvalidOperationException(exception.Message);
					}
				}

				roomCavePair.CaveRoom = caveRoom;
				roomCavePairs.Add(roomCavePair);
			}

			// Rooms are fitted one slot at a time, and each pick depends on earlier picks through
			// usage counts, uniqueness and required neighbors. Changing the iteration order
			// changes the result for the same seed.
			return AddRoomInfosIntoRoomGrid(roomGrid, roomCavePairs);
		}

		private static RoomGridBlueprint AddRoomInfosIntoRoomGrid(
			RoomGridBlueprint roomGrid,
			IList<RoomCaveRoomInfoPair> roomInfoPairs)
		{
			// Commit each RoomInfo to a the correct position in the Blueprint Palette, so that we can access
			// it later during the level gen process.
			var roomCaveBlueprintPairs = new List<RoomGridBlueprint.RoomCaveBlueprintPair>();
			for (int i = 0; i < roomInfoPairs.Count; i++)
			{
				RoomBlueprint primaryRoom = roomGrid.GetBlueprintForRoomByIndex(i);
				// The blueprints fetched from roomGrid are changed in place, and then the same
				// objects are wrapped in the returned grid.
				primaryRoom.RoomInfo = roomInfoPairs[i].Room;

				RoomBlueprint caveRoom = roomGrid.GetCaveBlueprintForRoomByIndex(i);
				caveRoom.RoomInfo = roomInfoPairs[i].CaveRoom;

				var roomCavePair = new RoomGridBlueprint.RoomCaveBlueprintPair();
				roomCavePair.CaveRoom = caveRoom;
				roomCavePair.Room = primaryRoom;
				roomCaveBlueprintPairs.Add(roomCavePair);
			}

			// Dimensions.x and PlacedQuests carry over, so the new grid keeps the width and quests
			// of the input.
			return new RoomGridBlueprint(roomCaveBlueprintPairs, roomGrid.Dimensions.x, roomGrid.PlacedQuests);
		}

        /// <summary>
        /// Gets a list of all rooms in the room library that can fit the fitting criteria. This ignores uniqueness.
        /// </summary>
        /// <returns>The all fitting rooms.</returns>
        /// <param name="criteria">Criteria.</param>
        public List<RoomInfo> GetAllFittingRooms(RoomFittingCriteria criteria)
        {
            var fittingRooms = new List<RoomInfo>();
            // Unlike GetBestRoomForCriteria, this applies no uniqueness, usage or exit-score
            // ordering. It returns every room that passes, in library order.
            foreach (var room in this.roomLibrary.AllRooms)
            {
                // Null library entries are skipped here, and DoesRoomfitCriteria would also reject
                // them.
                if (room == null)
                {
                    continue;
                }

                if(DoesRoomfitCriteria(room, criteria))
                {
                    fittingRooms.Add(room);
                }
            }

            return fittingRooms;
        }

		/// <summary>
		/// A room is rejected at the first criterion it fails. It fits only if it passes every
		/// check.
		/// </summary>
		private bool DoesRoomfitCriteria(RoomInfo roomInfo, RoomFittingCriteria criteria)
		{
			if (roomInfo == null)
			{
				return false;
			}

			if (roomInfo.NeverFitsZones)
			{
				return false;
			}

			if (roomInfo.PrimaryCategory != criteria.DesiredCategory)
			{
				return false;
			}

			// Every desired POI tag must be present in the room; extra tags on the room are
			// allowed. If A|B is desired, a room tagged A|B|C passes and a room tagged only A
			// fails. When no tags are desired, every room passes this check.
			if ((roomInfo.POITags & criteria.DesiredPOITags) != criteria.DesiredPOITags)
			{
				// This location isn't right for this room
				return false;
			}

			if (!roomInfo.AllowedBiomes.IsSet(criteria.DesiredBiome))
			{
				return false;
			}

			if (!roomInfo.DoesRoomFitWalls(criteria.DesiredOpenings))
			{
				return false;
			}

			// Sometimes we desire a room with a cave, so if we don't have one, then we bail.
			if (criteria.NeedsCaveDoor && !roomInfo.HasCaveDoor)
			{
				return false;
			}

			// If we don't want a cave, and it has a cave already,
			// then we bail
			// Except, we do care about the MustUseCaveEntrance
			if (!criteria.NeedsCaveDoor && roomInfo.HasCaveDoor && roomInfo.MustUseCaveEntrance)
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Picks the best room for criteria. Gets all rooms from library that meet the fitting criteria, and then
		/// attempts to use unused rooms. If all rooms that meet criterion have been used, then allow duplicates, using
		/// the Least duplicated rooms first.
		/// </summary>
		/// <returns>The most fit room for criteria.</returns>
		/// <param name="criteria">Criteria.</param>
		/// <param name="previouslyPickedRooms">Previously picked rooms.</param>
		/// <param name="rng">Rng.</param>
		private RoomInfo GetBestRoomForCriteria(RoomFittingCriteria criteria, List<RoomInfo> previouslyPickedRooms, System.Random rng)
		{
			var availableRooms = new List<RoomInfo>();
			foreach (var rm in this.roomLibrary.AllRooms)
			{
				if (DoesRoomfitCriteria(rm, criteria))
				{
					// A room also counts as unique when its embedded room is unique. The
					// uniqueness check below looks only for rm itself among the picked rooms.
					bool embeddedRoomIsUnique = rm.EmbeddedRoom != null && rm.EmbeddedRoom.RoomInfo != null && rm.EmbeddedRoom.RoomInfo.IsUnique;
					if (rm.IsUnique || embeddedRoomIsUnique)
					{
						if (previouslyPickedRooms.Contains(rm))
						{
							// Don't add this room, because it is unique and already in use
							continue;
						}
					}

					availableRooms.Add(rm);
				}
			}

			if (availableRooms.Count > 0)
			{
				// Shuffling first makes ties random. The exit-score loop below keeps the first
				// room with the lowest score, so among equally scored least-used rooms the
				// shuffled order decides, and the same rng seed gives the same pick.
				availableRooms.Shuffle(rng);

				// Sort by duplications
				var leastUsedRoomsDuplicationLevel = int.MaxValue;
				for (int i = 0; i < availableRooms.Count; i++)
				{
					// Usage counts include cave rooms, because those are also added to
					// previouslyPickedRooms. Only the rooms at the lowest count go on to scoring,
					// so a room used once is never chosen while a fitting room used zero times
					// exists.
					var roomUsageCount = previouslyPickedRooms.CountOf(availableRooms[i]);
					if (roomUsageCount < leastUsedRoomsDuplicationLevel)
					{
						leastUsedRoomsDuplicationLevel = roomUsageCount;
					}
				}

				var leastUsedRooms = new List<RoomInfo>();
				for (int i = 0; i < availableRooms.Count; i++)
				{
					if (previouslyPickedRooms.CountOf(availableRooms[i]) == leastUsedRoomsDuplicationLevel)
					{
						leastUsedRooms.Add(availableRooms[i]);
					}
				}

				// Now sort by which one has the fewest openings
				var least = int.MaxValue;
				RoomInfo mostFitRoom = null;
				foreach (var rm in leastUsedRooms)
				{
					// Lower is better. If only North is desired and the room is open North, East
					// and South, the score is 2.
					var score = GetRoomExitScore(rm, criteria.DesiredOpenings);
					if (score < least)
					{
						least = score;
						mostFitRoom = rm;
					}
				}

				return mostFitRoom;
			}

			// This is reached only when no library room passes DoesRoomfitCriteria, or when every
			// room that passes is unique and already picked.
			throw new InvalidOperationException(string.Format("Could not find room that fit room criteria. [{0}]", criteria));
		}

		/// <summary>
		/// Gets the exit score for the Room for the criteria. The lower the score, the more of a match the room is.
		/// We penalize extra openings, because the original exits are carved out in another stage, based on the Grid. 
		/// </summary>
		/// <returns>The room exit score.</returns>
		/// <param name="roomInfo">Room.</param>
		/// <param name="desiredOpenings">Desired openings.</param>
		public static int GetRoomExitScore(RoomInfo roomInfo, RoomWalls desiredOpenings)
		{
			// Only directions that are not desired add to the score. An opening in a desired
			// direction costs nothing, and any non-Wall type in an undesired direction adds 1.
			int exitScore = 0;
			foreach(var dir in RoomWallsUtilities.AllDirections)
			{
				if (!desiredOpenings.IsSet(dir))
				{
					if (roomInfo.Openings[dir] != RoomInfo.WallType.Wall)
					{
						exitScore++;
					}
				}
			}

			return exitScore;
		}

		/// <summary>
		/// Criteria to use for choosing a room to fit into a slot in the Blueprint Palette.
		/// </summary>
		[Serializable]
		public struct RoomFittingCriteria
		{
			/// <summary>
			/// desiredBiome is drawn as flags, but DoesRoomfitCriteria tests it with
			/// AllowedBiomes.IsSet.
			/// </summary>
			[EnumFlags]
			[SerializeField]
			private BiomeID desiredBiome;

			[SerializeField]
			private RoomInfo.Category desiredCategory;

			[SerializeField]
			private RoomWalls desiredOpenings;

			[SerializeField]
			private PointOfInterestTags desiredPOITags;

			[SerializeField]
			private bool needsCaveDoor;

			public BiomeID DesiredBiome { get { return this.desiredBiome; } set { this.desiredBiome = value; } }

			public RoomInfo.Category DesiredCategory { get { return this.desiredCategory; } set { this.desiredCategory = value; } }

			public RoomWalls DesiredOpenings { get { return this.desiredOpenings; } set { this.desiredOpenings = value; } }

			public PointOfInterestTags DesiredPOITags { get { return this.desiredPOITags; } set { this.desiredPOITags = value; } }

			public bool NeedsCaveDoor { get { return this.needsCaveDoor; } set { this.needsCaveDoor = value; } }

			public override string ToString()
			{
                return string.Format("[RoomFittingCriteria: \nDesiredBiome={0}, \nDesiredCategory={1}, \nDesiredOpenings={2}, \nHasCaveEntrance={3}, \nPOITags={4}]", 
					DesiredBiome, DesiredCategory, DesiredOpenings, NeedsCaveDoor, DesiredPOITags);
			}            
		}

		private class RoomCaveRoomInfoPair
		{
			public RoomInfo Room { get; set; }

			public RoomInfo CaveRoom { get; set; }
		}
	}
}
