/*
 * Scans a RoomGridBlueprint cell by cell in row-major order (y outer, x inner) and returns the
 * cells, 2x2 blocks or neighbor pairs for which a caller-supplied delegate returns true. The
 * delegates receive RoomBlueprint values read by coordinate, Null padding rooms included, so
 * predicates see every cell. Neighbor matches come back as CellWall values that record both cells
 * and their biomes. These can be compared against a BiomeConnection through MatchesTransition or
 * flipped with Reverse.
 */
using System.Collections.Generic;
using UnityEngine;

public static class RoomGridBlueprintSearcher {

    public delegate bool RoomCheck(RoomBlueprint room);

    public delegate bool RoomConnectionComparision(RoomBlueprint roomA, RoomBlueprint roomB, RoomWalls sharedWall);

    public delegate bool RoomSquareComparison(RoomBlueprint roomBL, RoomBlueprint roomBR, RoomBlueprint roomTL, RoomBlueprint roomTR);

    /// <summary>
    /// Describes a crossing from BiomeA into BiomeB through WallToBiomeB. The direction vector is
    /// derived from that wall on every read rather than stored.
    /// </summary>
    public struct BiomeConnection {
        public BiomeID BiomeA { get; private set; }

        public BiomeID BiomeB { get; private set; }

        public RoomWalls WallToBiomeB { get; private set; }

        public Vector2Int DirectionToBiomeB {
            get {
                return RoomWallsUtilities.GetDirectionForWall(this.WallToBiomeB);
            }
        }

        public BiomeConnection(BiomeID biomeA, BiomeID biomeB, RoomWalls wall) {
            this.BiomeA = biomeA;
            this.BiomeB = biomeB;
            this.WallToBiomeB = wall;
        }
    }

    public struct CellWall {
        public static readonly CellWall Empty;

        public BiomeID Biome { get; private set; }

        public BiomeID DestinationBiome { get; private set; }

        public Vector2Int Cell { get; private set; }

        public Vector2Int DestinationCell { get; private set; }

        /// <summary>
        /// Derived from the two cells on every read. For example, cell (2, 3) with destination (2,
        /// 4) gives the wall for direction (0, 1).
        /// </summary>
        public RoomWalls Wall {
            get {
                return RoomWallsUtilities.GetWallForDirection(this.DestinationCell - this.Cell);
            }
        }

        public CellWall(Vector2Int cell, BiomeID biomeAtCell, Vector2Int destinationCell, BiomeID biomeAtDestination) {
            this.Cell = cell;
            this.Biome = biomeAtCell;
            this.DestinationCell = destinationCell;
            this.DestinationBiome = biomeAtDestination;
        }

        public static CellWall Reverse(CellWall cellWall) {
            // Swaps both cells and both biomes, so the derived Wall is computed from the negated
            // direction.
            return new CellWall(cellWall.DestinationCell, cellWall.DestinationBiome, cellWall.Cell, cellWall.Biome);
        }

        public bool MatchesTransition(BiomeConnection transition) {
            // All three fields must match, so a CellWall matches a connection only in its own
            // direction. The reverse crossing needs Reverse or a second connection.
            return transition.BiomeA == this.Biome && transition.BiomeB == this.DestinationBiome && transition.WallToBiomeB == this.Wall;
        }
    }

    public static Vector2Int GetFirstCellMachingCriteria(RoomGridBlueprint roomGrid, RoomCheck check) {
        for (int j = 0; j < roomGrid.Dimensions.y; j++) {
            for (int i = 0; i < roomGrid.Dimensions.x; i++) {
                Vector2Int cell = new Vector2Int(i, j);
                RoomBlueprint room = roomGrid.GetBlueprintByLocalCoordinate(cell);

                if (check(room)) {
                    return cell;
                }
            }
        }

        // (-1, -1) signals no match, because it can never be a grid cell.
        return Vector2Int.one * -1;
    }

    public static List<Vector2Int> GetCellsMatchingCriteria(RoomGridBlueprint roomGrid, RoomCheck check) {
        List<Vector2Int> matchedCells = new List<Vector2Int>();
        for (int j = 0; j < roomGrid.Dimensions.y; j++) {
            for (int i = 0; i < roomGrid.Dimensions.x; i++) {
                Vector2Int cell = new Vector2Int(i, j);
                RoomBlueprint room = roomGrid.GetBlueprintByLocalCoordinate(cell);

                if (check(room)) {
                    matchedCells.Add(cell);
                }
            }
        }

        return matchedCells;
    }

    public static List<Vector2Int> Get2x2sMatchingCriteria(RoomGridBlueprint roomGrid, RoomSquareComparison comparison) {
        var matchedCells = new List<Vector2Int>();
        for (int j = 0; j < roomGrid.Dimensions.y; j++) {
            for (int i = 0; i < roomGrid.Dimensions.x; i++) {
                var cell = new Vector2Int(i, j);
                var room = roomGrid.GetBlueprintByLocalCoordinate(cell);

                // The cell is the bottom-left of the block. Only cells whose right, up and
                // up-right neighbors are all in bounds are tested, so the last column and the top
                // row never anchor a block: a 3x2 grid yields at most (0, 0) and (1, 0). The
                // arguments go in as (cell, right, up, up-right) to the BL, BR, TL and TR
                // parameters.
                var rightCell = cell + Vector2Int.right;
                if (roomGrid.IsPointInBounds(rightCell)) {
                    var blueprintR = roomGrid.GetBlueprintByLocalCoordinate(rightCell);

                    var upCell = cell + Vector2Int.up;
                    if (roomGrid.IsPointInBounds(upCell)) {
                        var blueprintU = roomGrid.GetBlueprintByLocalCoordinate(upCell);

                        var upRightCell = cell + new Vector2Int(1, 1);
                        if (roomGrid.IsPointInBounds(upRightCell)) {
                            var blueprintUR = roomGrid.GetBlueprintByLocalCoordinate(upRightCell);

                            if (comparison(room, blueprintR, blueprintU, blueprintUR)) {
                                matchedCells.Add(cell);
                            }
                        }
                    }
                }
            }
        }

        return matchedCells;
    }

    public static List<CellWall> GetNeighborsMatchingCriteria(RoomGridBlueprint roomGrid, RoomConnectionComparision comparison) {
        var matchingNeighbors = new List<CellWall>();
        for (int j = 0; j < roomGrid.Dimensions.y; j++) {
            for (int i = 0; i < roomGrid.Dimensions.x; i++) {
                var cell = new Vector2Int(i, j);
                var room = roomGrid.GetBlueprintByLocalCoordinate(cell);

                foreach (var dir in RoomWallsUtilities.GridDirections) {
                    var neighborPoint = cell + dir;
                    // Only bounds are checked here, not exits, unlike
                    // RoomGridBlueprint.GetNeighboringCoordinatesForCell. Each adjacent pair is
                    // offered once from each side, so a symmetric comparison adds every boundary
                    // twice, as A to B and as B to A.
                    if (roomGrid.IsPointInBounds(neighborPoint)) {
                        var neighborBlueprint = roomGrid.GetBlueprintByLocalCoordinate(neighborPoint);

                        // If the comparison encapsulates what we are looking for
                        // Then add it.
                        if (comparison(room, neighborBlueprint, RoomWallsUtilities.GetWallForDirection(dir))) {
                            CellWall matchedNeighbor = new CellWall(cell, room.BiomeID, neighborPoint, neighborBlueprint.BiomeID);
                            matchingNeighbors.Add(matchedNeighbor);
                        }

                    }
                }
            }
        }

        return matchingNeighbors;
    }
}
