/*
 * Lays a flat list of room/cave blueprint pairs into a fixed column-by-row grid, fills any
 * leftover cells with Null pairs, and then serves reads, writes and queries on that grid, either
 * by cell coordinate or by row-major index. The index-based accessors check bounds and convert
 * through GridMath before calling the coordinate-based ones, so both views address the same pair
 * objects. The biome queries compute a bounding rectangle of one biome's cells.
 * GetRoomGridForBiome cuts a smaller grid from that rectangle, with shifted room links and the
 * biome's weather. CalculateDistancesBetweenRooms runs the distance search from
 * RoomGridBlueprintUtilities, starting at the Foothills start room, and writes each room's
 * distance and return wall back into the grid. That search follows ExitsForReal, so it belongs
 * after the exits have been opened.
 */
using System.Collections.Generic;
using MelbeTiaGames.Tools;
using UnityEngine;

public class RoomGridBlueprint {

    // RoomCaveBlueprint Pairs, special case for quests that span more than 1 room
    private RoomCaveBlueprintPair[,] roomCaveBlueprintPairs;

    // A List of Index Pairs
    private IList<LinkedIndeces> allRoomLinks;

    // The Quests in this Grid
    private List<Quest> placedQuests;

    // Constructors
    public RoomGridBlueprint(IList<RoomCaveBlueprintPair> roomCaveBlueprintPairs, int desiredNumRoomColumns, List<Quest> placedQuests) {

        // Null or empty input is rejected before any sizing, so the column count worked out below
        // is at least 1.
        if (roomCaveBlueprintPairs == null || roomCaveBlueprintPairs.Count == 0) {
            throw new System.ArgumentException(string.Format("No rooms passed to RoomGridBlueprint constructor. A zone can't exist without a room."), "rooms");
        }

        // A column count below 1 is rejected. A count above the number of rooms is allowed and is
        // clamped below.
        if (desiredNumRoomColumns < 1) {
            throw new System.ArgumentException(string.Format("Invalid columns passed to RoomGridBlueprint constructor. Must be >= 1, but was {0}", desiredNumRoomColumns), "desiredNumRoomColumns");
        }

        int numRooms = roomCaveBlueprintPairs.Count;

        int numOutputColumns = Mathf.Min(numRooms, desiredNumRoomColumns);
        // Rows round up so that every room gets a cell. For example, 10 rooms in 4 columns gives
        // ceil(2.5) = 3 rows, which is 12 cells, 2 of them padding.
        int numOutputRows = Mathf.CeilToInt((float)numRooms / (float)numOutputColumns);

        // Dimensions.x is the column count and Dimensions.y is the row count. For example, 5 rooms
        // with 8 desired columns gives (5, 1), because the column count never exceeds the room
        // count.
        this.Dimensions = new Vector2Int(numOutputColumns, numOutputRows);

        //initial construction of the 2D array
        this.roomCaveBlueprintPairs = new RoomCaveBlueprintPair[this.Dimensions.x, this.Dimensions.y];

        //so now we have a consistently dimensioned 2D grid, and we need to shove our
        //is variable-length array of rooms into a fixed-size grid of the proper size. costs us some
        //memory but removes a ton of constraints.

        for (int i = 0; i < this.Dimensions.y; i++) {
            // Reads the source list at y * columns + x. When the count does not fill the last row
            // (7 rooms in 3x3), cells whose index reaches past the end of the list get Null
            // pairs.
            for (int j = 0; j < this.Dimensions.x; j++) {
                Vector2Int localCoordinate = new Vector2Int(j, i);
                int equivalentRoomIndex = GridMath.ConvertCoordinateToIndex(localCoordinate, this.Dimensions.x);
                // RoomCaveBlueprintPair is a class, so real cells hold the very pair objects from
                // the passed list. Later Set...AtCoordinate calls therefore also change those
                // objects as the caller sees them. Each padding cell gets a fresh pair of its own.
                this.roomCaveBlueprintPairs[j, i] = equivalentRoomIndex < numRooms
                    ? roomCaveBlueprintPairs[equivalentRoomIndex]
                    : new RoomCaveBlueprintPair { Room = RoomBlueprint.Null, CaveRoom = RoomBlueprint.Null };
            }
        }

        // The quest list is stored as given, so PlacedQuests may be null until the setter assigns
        // a list. The link list starts empty and is replaced as a whole by
        // SetLinkedRoomCoordinates.
        this.placedQuests = placedQuests;//allow non-initialized and assign at top level later....
        allRoomLinks = new List<LinkedIndeces>();
    }

    /// <summary>
    /// Backs Empty with a 0-by-0 grid and Dimensions left at (0, 0). NumRooms is therefore 0, every
    /// row and column loop does nothing, and GetFirstBiomeID takes its zero-width branch.
    /// </summary>
    private RoomGridBlueprint() {
        this.roomCaveBlueprintPairs = new RoomCaveBlueprintPair[0, 0];
        this.placedQuests = new List<Quest>();
    }

    // An Empty RoomGridBlueprint
    public static readonly RoomGridBlueprint Empty = new RoomGridBlueprint();

    //Counting
    public Vector2Int Dimensions { get; private set; }

    public int NumColumns {
        get {
            return this.Dimensions.x;
        }
    }
    public int NumRooms {
        get {
            // Counts cells, padding included, not the rooms passed in: 7 rooms laid out in 3
            // columns give 9. Index loops that run up to NumRooms therefore visit the Null padding
            // cells too.
            return this.Dimensions.x * this.Dimensions.y;
        }
    }

    public IList<LinkedIndeces> AllRoomLinks {
        get {
            return this.allRoomLinks;
        }
    }

    public WeatherID WeatherFX { get; set; }


    // List of Quests
    public List<Quest> PlacedQuests {
        get {
            return this.placedQuests;
        }
        set {
            this.placedQuests = value;
        }
    }

    /// <summary>
    /// Returns entries in row-major order: all of row y = 0 from left to right, then y = 1, and so
    /// on. Each entry pairs its (x, y) cell with the pair stored there, padding cells included.
    /// </summary>
    public List<(Vector2Int, RoomCaveBlueprintPair)> GetEnumerableEntries() {
        var list = new List<(Vector2Int, RoomCaveBlueprintPair)>();

        for (int j = 0; j < this.Dimensions.y; j++) {
            for (int i = 0; i < this.Dimensions.x; i++) {
                list.Add((new Vector2Int(i, j), this.roomCaveBlueprintPairs[i, j]));
            }
        }

        return list;
    }

    public BiomeID GetFirstBiomeID() {
        // Zero width only occurs for the Empty instance's 0-by-0 array, which falls back to
        // Foothills. A real grid is scanned from row y = 0, and OutOfBounds is returned only when
        // every cell holds RoomBlueprint.Null.
        if (this.roomCaveBlueprintPairs == null || this.roomCaveBlueprintPairs.GetLength(0) == 0) {
            return BiomeID.Foothills;
        }

        for (int j = 0; j < this.Dimensions.y; j++) {
            for (int i = 0; i < this.Dimensions.x; i++) {
                if (this.roomCaveBlueprintPairs[i, j].Room != RoomBlueprint.Null) {
                    return this.roomCaveBlueprintPairs[i, j].Room.BiomeID;
                }
            }
        }
        return BiomeID.OutOfBounds;
    }

    public RoomGridBlueprint GetRoomGridForBiome(BiomeID biomeID) {
        var subroomPairs = new List<RoomCaveBlueprintPair>();

        // The sub-grid covers the biome's bounding rectangle, so it can include cells of other
        // biomes. Those cells become Null pairs below.
        RectInt biomeBounds = this.GetBoundsForBiome(biomeID);

        // RectInt.allPositionsWithin steps through x fastest, then y. This matches the row-major
        // layout that the constructor rebuilds using the rectangle width as the column count, so
        // each cell lands at its offset from the bounds origin.
        foreach (var localCoord in biomeBounds.allPositionsWithin) {
            RoomCaveBlueprintPair roomCavePair = new RoomCaveBlueprintPair();

            RoomBlueprint room = GetBlueprintByLocalCoordinate(localCoord);
            if (room.BiomeID == biomeID) {
                // Matching cells get new RoomBlueprint instances constructed from this grid's room
                // and from its cave. The cave is taken whatever its own biome is.
                roomCavePair.Room = new RoomBlueprint(room);
                roomCavePair.CaveRoom = new RoomBlueprint(GetCaveBlueprintForRoomByLocalCoordinate(localCoord));
            }
            else {
                roomCavePair.Room = RoomBlueprint.Null;
                roomCavePair.CaveRoom = RoomBlueprint.Null;
            }

            subroomPairs.Add(roomCavePair);
        }

        List<LinkedIndeces> biomeLinkedRooms = new List<LinkedIndeces>(this.AllRoomLinks.Count);
        int biomeSubdivisionColumns = biomeBounds.size.x;

        Vector2Int subroomBoundsOriginOffset = biomeBounds.position;
        foreach (var linkedRoom in this.AllRoomLinks) {
            // A link is kept only when its LinkA room is in this biome and both ends fall inside
            // the bounds. For example, with bounds at (2, 1), the link (3, 1)-(3, 2) becomes (1,
            // 0)-(1, 1) after the origin is subtracted.
            if (GetBlueprintByLocalCoordinate(linkedRoom.LinkA).BiomeID == biomeID &&
                    biomeBounds.Contains(linkedRoom.LinkA) &&
                    biomeBounds.Contains(linkedRoom.LinkB)) {
                LinkedIndeces indecesInBiome = new LinkedIndeces(linkedRoom.LinkA - subroomBoundsOriginOffset, linkedRoom.LinkB - subroomBoundsOriginOffset);
                biomeLinkedRooms.Add(indecesInBiome);
            }
        }

        // The sub-grid starts with an empty quest list, the shifted links and the weather mapped
        // from the biome.
        var rgb = new RoomGridBlueprint(subroomPairs, biomeSubdivisionColumns, new List<Quest>());
        rgb.SetLinkedRoomCoordinates(biomeLinkedRooms);
        rgb.WeatherFX = this.GetWeatherForBiome(biomeID);
        return rgb;
    }

    public Vector2Int GetWorldOriginForBiomeID(BiomeID biomeID) {
        RectInt boundsForBiome = GetBoundsForBiome(biomeID);
        // Returns the bounds' min corner. This is the offset that GetRoomGridForBiome subtracts
        // from links, so adding it to a sub-grid cell gives the matching cell in this grid.
        return boundsForBiome.position;
    }

    public List<BiomeID> GetBiomeIDsInGrid() {
        var biomeIDs = new List<BiomeID>();

        for (int j = 0; j < this.Dimensions.y; j++) {
            for (int i = 0; i < this.Dimensions.x; i++) {
                // Collects distinct biomes in the order they are first seen, row-major. Padding
                // cells contribute whatever biome RoomBlueprint.Null reports.
                BiomeID roomBiome = this.roomCaveBlueprintPairs[i, j].Room.BiomeID;
                if (!biomeIDs.Contains(roomBiome)) {
                    biomeIDs.Add(roomBiome);
                }
            }
        }
        return biomeIDs;
    }

    public Vector2Int GetCellForCategoryInBiome(BiomeID biomeID, RoomInfo.Category category) {
        // Scans indices from 0, so the lowest-index match wins. When nothing matches it throws
        // rather than returning a sentinel, which is why CalculateDistancesBetweenRooms checks
        // with DoesBiomeContainRoomCateogry first.
        for (int roomIndex = 0; roomIndex < this.NumRooms; roomIndex++) {
            RoomBlueprint roomForOriginGraph = this.GetBlueprintForRoomByIndex(roomIndex);
            if (roomForOriginGraph.Category == category && roomForOriginGraph.BiomeID == biomeID) {
                return this.GetCoordinateForIndex(roomIndex);
            }
        }
        throw new System.Collections.Generic.KeyNotFoundException(string.Format("Can't get cell for category [{0}] in RoomGrid with biomeID [{1}] because no room with that category and biome exists.", category, biomeID));
    }

    public RoomBlueprint GetBlueprintForRoomByIndex(int index) {
        // Rejects negative indices and any index at or past the array's element count (padding
        // cells included). It then converts the index to (x, y) using the column count.
        if (this.roomCaveBlueprintPairs == null || index < 0 || index >= this.roomCaveBlueprintPairs.GetTotalNumElements()) {
            throw new System.ArgumentException(string.Format("Trying to Get RoomBlueprint by Index [{0}] that is out of bounds in grid, dimensions: {1}", index, this.Dimensions), "index");
        }
        Vector2Int localCoordinate = GridMath.ConvertIndexToCoordinate(index, this.NumColumns);
        return GetBlueprintByLocalCoordinate(localCoordinate);
    }

    public RoomBlueprint GetBlueprintByLocalCoordinate(Vector2Int coordinate) {
        // The coordinate overloads do no bounds check of their own before GetValue. Callers that
        // need a check use IsPointInBounds first.
        return this.roomCaveBlueprintPairs.GetValue(coordinate).Room;
    }

    public RoomBlueprint GetBlueprintByLocalCoordinate(int x, int y) {
        Vector2Int coordinate = new Vector2Int(x, y);
        return this.roomCaveBlueprintPairs.GetValue(coordinate).Room;
    }

    public RoomBlueprint GetCaveBlueprintForRoomByIndex(int index) {
        if (this.roomCaveBlueprintPairs == null || index < 0 || index >= this.roomCaveBlueprintPairs.GetTotalNumElements()) {
            throw new System.ArgumentException(string.Format("Trying to Get Cave RoomBlueprint by Index [{0}] that is out of bounds in grid, dimensions: {1}", index, this.Dimensions), "index");
        }
        Vector2Int localCoordinate = GridMath.ConvertIndexToCoordinate(index, this.NumColumns);
        return GetCaveBlueprintForRoomByLocalCoordinate(localCoordinate);
    }

    public RoomBlueprint GetCaveBlueprintForRoomByLocalCoordinate(Vector2Int coordinate) {
        return this.roomCaveBlueprintPairs.GetValue(coordinate).CaveRoom;
    }

    // Coordinate and Index Conversion
    public Vector2Int GetCoordinateForIndex(int index) {
        return GridMath.ConvertIndexToCoordinate(index, this.Dimensions);
    }

    public int GetIndexForCoordinate(Vector2Int coordinate) {
        return GridMath.ConvertCoordinateToIndex(coordinate, this.Dimensions.x);
    }

    /// <summary>
    /// Gives the same neighbors, in the same order, as GetNeighboringCoordinatesForCell, converted
    /// to row-major indices for the index-keyed arrays used by the distance search.
    /// </summary>
    public List<int> GetNeighboringIndecesForCell(Vector2Int cell, bool allowCrossingZones) {
        List<Vector2Int> neighboringCells = this.GetNeighboringCoordinatesForCell(cell, allowCrossingZones);

        var neighboringIndices = new List<int>(neighboringCells.Count);

        foreach (var neighborCoordinates in neighboringCells) {
            neighboringIndices.Add(GridMath.ConvertCoordinateToIndex(neighborCoordinates, this.NumColumns));
        }

        return neighboringIndices;
    }

    public List<Vector2Int> GetNeighboringCoordinatesForCell(Vector2Int cell, bool allowCrossingZones) {
        List<Vector2Int> neighbors = new List<Vector2Int>();

        RoomBlueprint centerRoom = this.GetBlueprintByLocalCoordinate(cell);
        // Directions are visited in RoomWallsUtilities.GridDirections order, and only cells inside
        // the grid are kept.
        foreach (Vector2Int direction in RoomWallsUtilities.GridDirections) {
            var neighborCell = cell + direction;
            if (this.IsPointInBounds(neighborCell)) {
                //only count connections if there is a real exit
                if (!centerRoom.ExitsForReal.IsSet(RoomWallsUtilities.GetWallForDirection(direction))) {
                    continue;
                }

                // Only the center room's exits are checked, so a passage open from this side
                // counts even if the neighbor's wall toward it is not set. OpenUpExitsBetweenCells
                // sets both sides together. With allowCrossingZones false, a neighbor in another
                // biome is dropped even when there is an open exit to it.
                if (!allowCrossingZones) {
                    RoomBlueprint neighborRoom = this.GetBlueprintByLocalCoordinate(neighborCell);
                    if (centerRoom.BiomeID != neighborRoom.BiomeID) {
                        continue;
                    }
                }

                neighbors.Add(neighborCell);
            }
        }

        return (neighbors);
    }

    // Room Modifications
    public void SetRoomBlueprintAtIndex(RoomBlueprint roomBlueprint, int index) {
        if (this.roomCaveBlueprintPairs == null || index < 0 || index >= this.roomCaveBlueprintPairs.GetTotalNumElements()) {
            throw new System.ArgumentException(string.Format("Trying to Set RoomBlueprint at Index [{0}] that is out of bounds in grid, dimensions: {1}", index, this.Dimensions), "index");
        }
        Vector2Int localCoordinate = GridMath.ConvertIndexToCoordinate(index, this.NumColumns);
        this.SetRoomBlueprintAtCoordinate(roomBlueprint, localCoordinate);
    }

    public void SetRoomBlueprintAtCoordinate(RoomBlueprint roomBlueprint, Vector2Int coordinate) {
        // Replaces only the Room half of the existing pair, in place, and leaves its CaveRoom
        // alone. Unlike the index overload, there is no bounds check here.
        this.roomCaveBlueprintPairs[coordinate.x, coordinate.y].Room = roomBlueprint;
    }

    public void SetCaveRoomBlueprintAtIndex(RoomBlueprint roomBlueprint, int index) {
        if (this.roomCaveBlueprintPairs == null || index < 0 || index >= this.roomCaveBlueprintPairs.GetTotalNumElements()) {
            throw new System.ArgumentException(string.Format("Trying to Set Cave RoomBlueprint at Index [{0}] that is out of bounds in grid, dimensions: {1}", index, this.Dimensions), "index");
        }
        Vector2Int localCoordinate = GridMath.ConvertIndexToCoordinate(index, this.NumColumns);
        this.SetCaveRoomBlueprintAtCoordinate(roomBlueprint, localCoordinate);
    }

    public void SetCaveRoomBlueprintAtCoordinate(RoomBlueprint roomBlueprint, Vector2Int coordinate) {
        this.roomCaveBlueprintPairs[coordinate.x, coordinate.y].CaveRoom = roomBlueprint;
    }

    public void SetLinkedRoomCoordinates(List<LinkedIndeces> linkedIndeces) {
        // Keeps the passed list itself rather than a copy, so later changes to that list show
        // through AllRoomLinks.
        this.allRoomLinks = linkedIndeces;
    }

    // Room Checks
    public bool DoesBiomeContainRoomCateogry(BiomeID biomeID, RoomInfo.Category category) {

        for (int roomIndex = 0; roomIndex < this.NumRooms; roomIndex++) {
            RoomBlueprint roomForOriginGraph = this.GetBlueprintForRoomByIndex(roomIndex);
            if (roomForOriginGraph.Category == category && roomForOriginGraph.BiomeID == biomeID) {
                return true;
            }
        }
        return false;
    }

    public bool DoesRoomAtIndexRequireCave(int index) {
        RoomBlueprint room = this.GetBlueprintForRoomByIndex(index);
        // A room whose info sets MustUseCaveEntrance returns true even when its cave is Null.
        // Otherwise, a cave with a non-Null category requires the entrance unless the room's info
        // reports an embedded room.
        if (room.RoomInfo != null && room.RoomInfo.MustUseCaveEntrance) {
            //mark this true to override the room info's entry requirement
            return true;
        }
        return (this.GetCaveBlueprintForRoomByIndex(index).Category != RoomInfo.Category.Null
            && (room.RoomInfo == null || !room.RoomInfo.HasEmbeddedRoom));
    }

    public void OpenUpExitsBetweenCells(Vector2Int cell, Vector2Int destinationCell) {
        // Does nothing if either cell is out of bounds. The wall comes from destinationCell -
        // cell, so going from (1, 1) to (2, 1) uses the wall for direction (1, 0) on the source
        // room and its opposite on the destination room.
        if (this.roomCaveBlueprintPairs.PointIsInBounds(cell) && this.roomCaveBlueprintPairs.PointIsInBounds(destinationCell)) {
            RoomBlueprint fromRoom = this.GetBlueprintByLocalCoordinate(cell);
            RoomWalls fromRoomWalls = fromRoom.ExitsForReal;

            RoomBlueprint toRoom = this.GetBlueprintByLocalCoordinate(destinationCell);
            RoomWalls toRoomWalls = toRoom.ExitsForReal;

            RoomWalls sharedWall = RoomWallsUtilities.GetWallForDirection(destinationCell - cell);

            fromRoomWalls.Set(sharedWall);
            toRoomWalls.Set(sharedWall.GetOpposite());

            // Both rooms are replaced with new blueprints that carry the updated walls; the stored
            // blueprints are not edited in place.
            RoomBlueprint newFromRoom = new RoomBlueprint(fromRoom);
            RoomBlueprint newToRoomBlueprint = new RoomBlueprint(toRoom);

            newFromRoom.ExitsForReal = fromRoomWalls;
            newToRoomBlueprint.ExitsForReal = toRoomWalls;

            this.SetRoomBlueprintAtCoordinate(newFromRoom, cell);
            this.SetRoomBlueprintAtCoordinate(newToRoomBlueprint, destinationCell);
        }
    }

    /// <summary>
    /// Get whether a given point is within the bounds of this grid coordinate system
    /// </summary>
    /// <param name="point">(int x, int y) point to be checked</param>
    /// <returns>True if it's in bounds, False otherwise</returns>
    public bool IsPointInBounds(Vector2Int point) {
        return this.roomCaveBlueprintPairs.PointIsInBounds(point);
    }

    // Other Calculations
    // Calculates all distances between rooms, must be done after everything else in GridBlueprint is corrent
    public void CalculateDistancesBetweenRooms() {

        Vector2Int startingCoordinate;

        // The start is the Foothills LandingZone if there is one, otherwise the Foothills
        // EnterFromTutorial cell. If neither exists, GetCellForCategoryInBiome throws.
        if (this.DoesBiomeContainRoomCateogry(BiomeID.Foothills, RoomInfo.Category.LandingZone)) {
            startingCoordinate = this.GetCellForCategoryInBiome(BiomeID.Foothills, RoomInfo.Category.LandingZone);
        }
        else {
            startingCoordinate = this.GetCellForCategoryInBiome(BiomeID.Foothills, RoomInfo.Category.EnterFromTutorial);
        }

        // Run DDA, will populate the Distances Array, and the walkback array
        RoomGridBlueprintUtilities.RoomGridCompass roomGridCompass = RoomGridBlueprintUtilities.CalculateRoomDistances(this, startingCoordinate);

        // Assign distances to Blueprints, note distances to each Blueprint
        for (int i = 0; i < this.NumRooms; i++) {
            // The search arrays are indexed by row-major room index, padding included. Rooms the
            // search never reaches keep int.MaxValue and RoomWalls.None. Each walkback entry is
            // the wall that leads one step toward the start, and every blueprint is written back
            // through SetRoomBlueprintAtIndex.
            RoomBlueprint currentBluePrint = this.GetBlueprintForRoomByIndex(i);
            currentBluePrint.DistanceToLandingZone = roomGridCompass.DistancesToStart[i];
            currentBluePrint.ClosestExitToLandingZone = roomGridCompass.WalkbackPath[i];
            this.SetRoomBlueprintAtIndex(currentBluePrint, i);
        }
    }

    // Private Conveinences
    private RectInt GetBoundsForBiome(BiomeID biomeID) {
        // Starts min and max at opposite extremes so the first matching cell sets both. For
        // example, cells at (1, 0), (2, 0) and (1, 1) give min (1, 0), max (2, 1) and size (2, 2);
        // the +1 makes the size include the max cell.
        Vector2Int min = Vector2Int.one * int.MaxValue;
        Vector2Int max = Vector2Int.one * int.MinValue;

        for (int roomIndex = 0; roomIndex < this.NumRooms; roomIndex++) {
            if (this.GetBlueprintForRoomByIndex(roomIndex).BiomeID == biomeID) {
                Vector2Int worldCoordinate = this.GetCoordinateForIndex(roomIndex);

                if (worldCoordinate.x < min.x) {
                    min.x = worldCoordinate.x;
                }

                if (worldCoordinate.y < min.y) {
                    min.y = worldCoordinate.y;
                }

                if (worldCoordinate.x > max.x) {
                    max.x = worldCoordinate.x;
                }

                if (worldCoordinate.y > max.y) {
                    max.y = worldCoordinate.y;
                }
            }
        }

        return new RectInt(min, (max - min) + Vector2Int.one);
    }

    private WeatherID GetWeatherForBiome(BiomeID biome) {
        // Biomes not listed here get WeatherID.None.
        return biome switch {
            BiomeID.Foothills => WeatherID.Clouds,
            BiomeID.Swamp => WeatherID.Drizzle,
            BiomeID.Mountains => WeatherID.Snow,
            _ => WeatherID.None,
        };
    }

    // RoomCaveBlueprintPair just points to room and cave blueprint
    public class RoomCaveBlueprintPair {
        /// <summary>
        /// The pair is a reference type, so a pair stored in the grid is shared with anyone else
        /// holding it. The grid setters change Room or CaveRoom on that shared object.
        /// </summary>
        public RoomBlueprint Room { get; set; }
        public RoomBlueprint CaveRoom { get; set; }
    }

    // LinkedIndeces, make sure to use these things to index:
    // We shouldn't be indexing room links 
    public struct LinkedIndeces {

        /// <summary>
        /// Stores two cell coordinates. In a grid returned by GetRoomGridForBiome, they are
        /// relative to the origin of the biome's bounds.
        /// </summary>
        public LinkedIndeces(Vector2Int linkA, Vector2Int linkB) {
            this.LinkA = linkA;
            this.LinkB = linkB;
        }

        public Vector2Int LinkA { get; private set; }
        public Vector2Int LinkB { get; private set; }

    }
}
