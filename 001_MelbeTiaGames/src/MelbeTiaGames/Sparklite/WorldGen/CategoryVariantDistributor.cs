namespace MelbeTiaGames.Sparklite.WorldGen
{
    using System;
    using System.Collections.Generic;
    using MelbeTiaGames.Tools;
    using UnityEngine;

    /// <summary>
    /// Picks the variant of each room whose category leads to another scene: the furnace layout
    /// of a mine entrance, the vault of a shrine, the starting door of the minigame. Runs after
    /// the category distributor; the doors pass the variant on to the scene they lead to.
    /// </summary>
    public class CategoryVariantDistributor
    {
        private readonly FurnaceLayoutTable furnaceLayouts;

        public CategoryVariantDistributor(FurnaceLayoutTable furnaceLayouts)
        {
            this.furnaceLayouts = furnaceLayouts;
        }

        /// <summary>
        /// Mine entrances get distinct furnace layouts of their biome and shrines get distinct
        /// vaults, both in a random order drawn from rng; the minigame gets the index of its biome
        /// among the playable biomes. Throws InvalidOperationException when a biome with a mine
        /// entrance has no furnace layout.
        /// </summary>
        public void DistributeCategoryVariants(RoomGridBlueprint roomGrid, System.Random rng)
        {
            var vaultIDs = new List<int>();
            for (int i = 0; i < VaultLevelManager.NumVaults; i++)
            {
                vaultIDs.Add(i);
            }

            vaultIDs.Shuffle(rng);
            int numShrines = 0;

            foreach (BiomeID biome in roomGrid.GetBiomeIDsInGrid())
            {
                List<int> furnaceIDs = this.furnaceLayouts.GetAllLayoutIDsForBiome(biome);
                furnaceIDs.Shuffle(rng);
                int numMineEntrances = 0;

                var cells = RoomGridBlueprintSearcher.GetCellsMatchingCriteria(roomGrid, r => r.BiomeID == biome);
                foreach (Vector2Int cell in cells)
                {
                    RoomBlueprint blueprint = roomGrid.GetBlueprintByLocalCoordinate(cell);
                    switch (blueprint.Category)
                    {
                        case RoomInfo.Category.MineEntrance:
                            if (furnaceIDs.Count == 0)
                            {
                                throw new InvalidOperationException($"CategoryVariantDistributor found no furnace layout for the mine entrance in biome [{biome}].");
                            }

                            blueprint.CategoryVariantID = furnaceIDs[numMineEntrances++ % furnaceIDs.Count];
                            break;

                        case RoomInfo.Category.Shrine:
                            blueprint.CategoryVariantID = vaultIDs[numShrines++ % vaultIDs.Count];
                            break;

                        case RoomInfo.Category.Minigame:
                            blueprint.CategoryVariantID = Math.Max(0, Array.IndexOf(BiomeIDUtilities.PlayableBiomes, biome));
                            break;

                        default:
                            continue;
                    }

                    roomGrid.SetRoomBlueprintAtCoordinate(blueprint, cell);
                }
            }
        }
    }
}
