using BitStrap;
using MelbeTiaGames.Sparklite.WorldGen;
using MelbeTiaGames.Tools;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.SceneManagement;

public class WorldGenReporter : RBMonoBehaviour
{
	private class WorldAnalyzer
	{
		/// <summary>
		/// Counts are floats so that totals summed over several worlds can later be divided into
		/// averages without casting.
		/// </summary>
		public struct RoomOccurances
		{
			public float NumOccurances { get; set; }
			public float NumSubOptimalOccurances { get; set; }
		}

		private WorldBlueprint world;

		public WorldAnalyzer(WorldBlueprint world)
		{
			this.world = world;
		}

		/// <summary>
		/// Every known layout gets an entry, with zero for layouts never generated in the biome, so
		/// results from different worlds share the same keys.
		/// </summary>
		public Dictionary<RoomWalls, int> GetAllLayoutCountsForBiome(BiomeID biome)
		{
			var layoutsEncounteredOnBiome = this.world.WorldGrid.GetEnumerableEntries()
														  .Where(c => c.Item2.Room.BiomeID == biome)
														  .Select(c => c.Item2.Room.ExitsForReal);

			var layoutOccurances = new Dictionary<RoomWalls, int>();
			foreach (var layout in RoomWallsUtilities.Layouts.AllLayouts)
			{
				// The query is re-enumerated for each layout, costing one pass over the grid per
				// layout.
				int numOccurances = layoutsEncounteredOnBiome.Where(r => r == layout).Count();
				layoutOccurances.Add(layout, numOccurances);
			}

			return layoutOccurances;
		}

		/// <summary>
		/// Keyed by RoomInfo name, so distinct assets with the same name are merged.
		/// </summary>
		public Dictionary<string, RoomOccurances> GetRoomInfoOccurances(List<RoomInfo> allRooms)
		{
			var roomsEncountered = this.world.WorldGrid.GetEnumerableEntries();
			Dictionary<string, RoomOccurances> roomInfoOccurances = new Dictionary<string, RoomOccurances>();
			foreach (var cell in roomsEncountered)
			{
				var roomBlueprint = cell.Item2.Room;

				// Update the occurance count for this room
				RoomOccurances entry;
				roomInfoOccurances.TryGetValue(roomBlueprint.RoomInfo.name, out entry);
				++entry.NumOccurances;
				// Check if this is a suboptimal fit and if so, update the suboptimal count
				int roomExitScore = ZoneRoomFitter.GetRoomExitScore(roomBlueprint.RoomInfo, this.world.WorldGrid.GetBlueprintByLocalCoordinate(cell.Item1).ExitsForReal);
				if (roomExitScore > 0)
				{
					++entry.NumSubOptimalOccurances;
				}

				roomInfoOccurances[roomBlueprint.RoomInfo.name] = entry;
			}

			// Rooms that can fit but never appeared are added with zero counts; rooms flagged
			// NeverFitsZones are left out unless they did appear.
			foreach (var room in allRooms)
			{
				// The room didn't show up in our dictionary because it wasn't encountered
				if (!roomInfoOccurances.ContainsKey(room.name) && !room.NeverFitsZones)
				{
					roomInfoOccurances.Add(room.name, new RoomOccurances());
				}
			}

			return roomInfoOccurances;
		}
	}

	[SerializeField]
	private int numWorlds;

	[SerializeField] private BiomeID biomeToAnalyze;

	/// <summary>
	/// Generates numWorlds worlds with the WorldGeneratorTrigger beside this component, for the
	/// current save game and random seeds, and logs per world the average and maximum count of each
	/// exit layout in biomeToAnalyze and of each room allowed there.
	/// </summary>
	[Button]
	public void RunReport()
	{
		var generator = this.GetExpectedComponent<WorldGeneratorTrigger>();
		var saveGame = ApplicationManager.Instance.CurrentSaveGameData;
		var biomeRooms = RoomInfoLibrary.Instance.AllRooms.Where(r => (r.AllowedBiomes & this.biomeToAnalyze) != 0).ToList();
		var layoutTotals = new Dictionary<RoomWalls, int>();
		var layoutMaximums = new Dictionary<RoomWalls, int>();
		var roomTotals = new Dictionary<string, WorldAnalyzer.RoomOccurances>();
		var roomMaximums = new Dictionary<string, WorldAnalyzer.RoomOccurances>();
		for (int i = 0; i < this.numWorlds; i++)
		{
			var analyzer = new WorldAnalyzer(generator.GenerateWorld(Random.Range(-100000, 100000), saveGame));
			var layouts = analyzer.GetAllLayoutCountsForBiome(this.biomeToAnalyze);
			var rooms = analyzer.GetRoomInfoOccurances(biomeRooms);
			layoutTotals = AddIntDictionaries(layoutTotals, layouts);
			layoutMaximums = CompareDictionariesForMaximumValues(layoutMaximums, layouts);
			roomTotals = AddRoomOccuranceDictionaries(roomTotals, rooms);
			roomMaximums = CompareRoomOccuranceDictionariesForMaximumValues(roomMaximums, rooms);
		}

		var report = new StringBuilder();
		report.AppendLine(string.Format("World gen report: {0} over {1} worlds", this.biomeToAnalyze, this.numWorlds));
		foreach (var pair in layoutTotals)
		{
			report.AppendLine(string.Format("Layout {0}: average {1:0.00}, max {2}", pair.Key, (float)pair.Value / this.numWorlds, layoutMaximums[pair.Key]));
		}

		foreach (var pair in roomTotals.Where(p => biomeRooms.Any(r => r.name == p.Key)))
		{
			report.AppendLine(string.Format("Room {0}: average {1:0.00} ({2:0.00} suboptimal), max {3}",
				pair.Key, pair.Value.NumOccurances / this.numWorlds, pair.Value.NumSubOptimalOccurances / this.numWorlds, roomMaximums[pair.Key].NumOccurances));
		}

		Debug.Log(report.ToString());
	}

	/// <summary>
	/// Returns a new dictionary holding the per-key sum, e.g. {a:2} and {a:3, b:1} give {a:5, b:1};
	/// neither input is changed.
	/// </summary>
	private static Dictionary<T,int> AddIntDictionaries<T>(Dictionary<T,int> dictA, Dictionary<T,int> dictB)
	{
		Dictionary<T, int> toReturn = new Dictionary<T, int>();
		foreach(var pair in dictA)
		{
			toReturn.Add(pair.Key, pair.Value);
		}

		foreach (var pair in dictB)
		{
			// Add this value if it doesn't already exist, otherwise sum the entries and add the result
			if (toReturn.ContainsKey(pair.Key))
			{
				toReturn[pair.Key] += pair.Value;
				continue;
			}
		
			// Key is missing in the first dictionary, insert this entry
			toReturn.Add(pair.Key, pair.Value);
		}

		return toReturn;
	}

	private static Dictionary<T, WorldAnalyzer.RoomOccurances> AddRoomOccuranceDictionaries<T>(Dictionary<T, WorldAnalyzer.RoomOccurances> dictA, Dictionary<T, WorldAnalyzer.RoomOccurances> dictB)
	{
		Dictionary<T, WorldAnalyzer.RoomOccurances> toReturn = new Dictionary<T, WorldAnalyzer.RoomOccurances>();
		foreach (var pair in dictA)
		{
			toReturn.Add(pair.Key, pair.Value);
		}

		foreach (var pair in dictB)
		{
			// Add this value if it doesn't already exist, otherwise sum the entries and add the result
			if (toReturn.ContainsKey(pair.Key))
			{
				var entry = toReturn[pair.Key];
				// RoomOccurances is a struct, so the copy is changed and written back to the
				// dictionary.
				entry.NumOccurances = toReturn[pair.Key].NumOccurances + pair.Value.NumOccurances;
				entry.NumSubOptimalOccurances = toReturn[pair.Key].NumSubOptimalOccurances + pair.Value.NumSubOptimalOccurances;
				toReturn[pair.Key] = entry ;
				continue;
			}

			// Key is missing in the first dictionary, insert this entry
			toReturn.Add(pair.Key, pair.Value);
		}

		return toReturn;
	}

	/// <summary>
	/// Keeps the larger value per key, e.g. {a:4} and {a:2, b:1} give {a:4, b:1}; a new dictionary
	/// is returned.
	/// </summary>
	private static Dictionary<T, int> CompareDictionariesForMaximumValues<T>(
		Dictionary<T, int> currentMaximums, Dictionary<T, int> dictToCheck)
	{
		var maximums = new Dictionary<T, int>(currentMaximums);
		foreach (var pair in dictToCheck)
		{
			// The initial dictionary didn't have an entry (can't be the max), so just add it
			if (!maximums.ContainsKey(pair.Key))
			{
				maximums.Add(pair.Key, pair.Value);
			}
			else if (maximums[pair.Key] < pair.Value)
			{
				maximums[pair.Key] = pair.Value;
			}
		}

		return maximums;
	}

	private static Dictionary<T, WorldAnalyzer.RoomOccurances> CompareRoomOccuranceDictionariesForMaximumValues<T>(
		Dictionary<T, WorldAnalyzer.RoomOccurances> currentMaximums, Dictionary<T, WorldAnalyzer.RoomOccurances> dictToCheck)
	{
		var maximums = new Dictionary<T, WorldAnalyzer.RoomOccurances>(currentMaximums);
		foreach (var pair in dictToCheck)
		{
			// The initial dictionary didn't have an entry (can't be the max), so just add it
			if (!maximums.ContainsKey(pair.Key))
			{
				maximums.Add(pair.Key, pair.Value);
			}
			else if (maximums[pair.Key].NumOccurances < pair.Value.NumOccurances)
			{
				maximums[pair.Key] = pair.Value;
			}
		}

		return maximums;
	}
}
