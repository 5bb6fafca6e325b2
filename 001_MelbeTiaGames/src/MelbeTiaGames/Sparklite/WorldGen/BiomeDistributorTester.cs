/*
 * Inspector tool that generates one biome grid from serialized ranges and paints it onto the
 * Tilemap on the same GameObject. Test draws a grid size, a foothills fraction, a corner shift and
 * a child seed from one seeded generator, then calls BiomeDistributor.CreateBiomeGrid.
 * PushGridToTilemap then maps each room's biome to a configured tile.
 */
using BitStrap;
using MelbeTiaGames.Tools;
using System;
using UnityEngine;
using UnityEngine.Tilemaps;

namespace MelbeTiaGames.Sparklite.WorldGen
{
    public class BiomeDistributorTester : RBMonoBehaviour
    {
        [Header("Tester Config")]
        [SerializeField]
        private TilePerBiome[] tiles;

        [Header("Generator Params")]
        [SerializeField]
        private int seed;

        [SerializeField]
        private Vector2Int minSize;

        [SerializeField]
        private Vector2Int maxSize;

        [SerializeField]
        private FloatBounds foothillsFillPercent;

        [SerializeField]
        private FloatBounds cornerShiftPercent;

        /// <summary>
        /// BitStrap's Button attribute shows Test as a button in the inspector.
        /// </summary>
        [Button]
        public void Test()
        {
            var rng = RandomUtilities.GetRandomNumberGenerator(this.seed);
            var generator = new BiomeDistributor();
            // Adding 1 makes maxSize inclusive because Next's upper bound is exclusive; minSize.x
            // 8 and maxSize.x 12 give widths 8 to 12. The draws happen in argument order, so
            // rearranging them changes the result for a given seed.
            var gridSize = new Vector2Int(
                rng.Next(this.minSize.x, this.maxSize.x + 1),
                rng.Next(this.minSize.y, this.maxSize.y + 1));
            RoomGridBlueprint roomGridBlueprint = generator.CreateBiomeGrid(
                gridSize,
                this.foothillsFillPercent.GetRandomValueWithinBounds(rng),
                this.cornerShiftPercent.GetRandomValueWithinBounds(rng),
                rng.Next());

            // Requires a Tilemap component on this GameObject.
            var tilemap = GetComponent<Tilemap>();
            this.PushGridToTilemap(roomGridBlueprint, tilemap, this.tiles);
        }

        private void PushGridToTilemap(RoomGridBlueprint roomGrid, Tilemap tilemap, TilePerBiome[] tiles)
        {
            tilemap.ClearAllTiles();
            for (int i = 0; i < roomGrid.NumRooms; i++)
            {
                // Room index i is turned back into a cell position using the grid width.
                Vector2Int coordinate = GridMath.ConvertIndexToCoordinate(i, roomGrid.Dimensions.x);
                TileBase tileToPush = null;
                RoomBlueprint roomBlueprint = roomGrid.GetBlueprintForRoomByIndex(i);

                // The loop does not stop at a match, so when two entries share a biome the later
                // one wins. With no match the tile stays null, and SetTile leaves that cell empty.
                foreach (var tilePerBiome in tiles)
                {
                    if (tilePerBiome.Biome == roomBlueprint.BiomeID)
                    {
                        tileToPush = tilePerBiome.Tile;
                    }
                }

                tilemap.SetTile(coordinate.ToVector3Int(), tileToPush);
            }
        }

        /// <summary>
        /// Serializable so the tiles array can be edited in the inspector; each entry pairs a biome
        /// with the tile painted for it.
        /// </summary>
        [Serializable]
        private class TilePerBiome
        {
            [SerializeField]
            private BiomeID biome;

            [SerializeField]
            private TileBase tile;

            public BiomeID Biome
            {
                get
                {
                    return this.biome;
                }
            }

            public TileBase Tile
            {
                get
                {
                    return this.tile;
                }
            }
        }
    }
}
