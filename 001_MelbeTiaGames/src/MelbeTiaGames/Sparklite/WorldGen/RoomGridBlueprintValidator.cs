namespace MelbeTiaGames.Sparklite.WorldGen
{
    using System.Collections.Generic;
    using UnityEngine;

    public class RoomGridBlueprintValidator
    {
        private float expectedRatioOfFoothills;

        /// <summary>
        /// foothillsRatio is the share of rooms expected to be foothills, 0 to 1.
        /// </summary>
        public RoomGridBlueprintValidator(float foothillsRatio)
        {
            this.expectedRatioOfFoothills = foothillsRatio;
        }

        /// <summary>
        /// A lazy method for validating maps. It's called from editor code that attempts many maps until we find a
        /// "good" one. This method is the bar for measuring what is good.
        /// </summary>
        /// <returns><c>true</c>, if the blueprint is valid, <c>false</c> otherwise.</returns>
        /// <param name="roomGrid">Room grid.</param>
        public bool IsBlueprintValid(RoomGridBlueprint roomGrid)
        {
            if (roomGrid == null)
            {
                return false;
            }

            // Ensure no rooms are marked as Out Of Bounds
            for (int i = 0; i < roomGrid.NumRooms; ++i)
            {
                if (roomGrid.GetBlueprintForRoomByIndex(i).BiomeID == BiomeID.OutOfBounds)
                {
                    return false;
                }
            }
            // A null grid or any OutOfBounds room fails before the count check runs.
            if (!IsRoomCountExpected(roomGrid))
            {
                return false;
            }

            return true;
        }

        private bool IsRoomCountExpected(RoomGridBlueprint roomGrid)
        {
            var biomeIDCounter = new Dictionary<BiomeID, int>();
            for (int i = 0; i < roomGrid.NumRooms; ++i)
            {
                var roomBlueprint = roomGrid.GetBlueprintForRoomByIndex(i);
                if (biomeIDCounter.ContainsKey(roomBlueprint.BiomeID))
                {
                    biomeIDCounter[roomBlueprint.BiomeID]++;
                }
                else
                {
                    biomeIDCounter.Add(roomBlueprint.BiomeID, 1);
                }
            }

            var biomes = new List<BiomeID>
            {
                BiomeID.Foothills,
                BiomeID.Forest,
                BiomeID.Swamp,
                BiomeID.Desert,
                BiomeID.Mountains,
            };

            // 0.8 is a magic number that determines how much we favor the foothills when evaluating good room counts
            var foothillWeightMultiplier = 0.8f;
            // The rest of the ratio is split evenly across all five listed biomes, Foothills
            // included. E.g. ratio 0.2 gives 0.8 / 5 = 0.16 each.
            var sparkies = (1f - this.expectedRatioOfFoothills) / biomes.Count;
            // Minimum counts use floor and the 0.8 slack. E.g. 100 rooms at ratio 0.2 needs 16
            // foothills (0.2*100*0.8) and 12 of each other biome (0.16*100*0.8 = 12.8, floored).
            var biomesToExpectedCounts = new Dictionary<BiomeID, int>()
            {
                { BiomeID.Foothills, Mathf.FloorToInt(this.expectedRatioOfFoothills * roomGrid.NumRooms * foothillWeightMultiplier) },
                { BiomeID.Forest, Mathf.FloorToInt(sparkies * roomGrid.NumRooms * foothillWeightMultiplier) },
                { BiomeID.Swamp, Mathf.FloorToInt(sparkies * roomGrid.NumRooms * foothillWeightMultiplier) },
                { BiomeID.Desert, Mathf.FloorToInt(sparkies * roomGrid.NumRooms * foothillWeightMultiplier) },
                { BiomeID.Mountains, Mathf.FloorToInt(sparkies * roomGrid.NumRooms * foothillWeightMultiplier) },
            };

            foreach (var biome in biomes)
            {
                // A biome with no rooms at all fails even when its expected count floors to 0.
                if (!biomeIDCounter.ContainsKey(biome) || biomeIDCounter[biome] < biomesToExpectedCounts[biome])
                {
                    return false;
                }
            }

            return true;
        }
    }
}
