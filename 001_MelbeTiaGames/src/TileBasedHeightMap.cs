using System;
using System.Collections.Generic;
using MelbeTiaGames.Tools;
using UnityEngine;
using UnityEngine.Tilemaps;

/// <summary>
/// 2.5D Height Map that is Tile Based.
/// </summary>
[Serializable]
public class TileBasedHeightMap : HeightMap
{
    /// <summary>
    /// CellHeights
    /// - Stored as x,y where 0,0 is bottom-left
    /// </summary>
    private CellHeight[,] cellHeights;

    /// <summary>
    /// Caches maximum and minimum for height.
    /// </summary>
    private float maxHeightLayer;
    private float minHeightLayer;

    private Vector3 cellSize;

    /// <summary>
    /// Initializes a new instance of the <see cref="TileBasedHeightMap"/> class.
    /// </summary>
    /// <param name="worldOrigin">World the origin.</param>
    /// <param name="heightMarkupMap">Height markup map.</param>
    public TileBasedHeightMap(Vector3 worldOrigin, Tilemap heightMarkupMap) : base(worldOrigin)
    {
        // The minimum and maximum are set again by CacheMinAndMaxHeight before the invalid pass
        // reads them.
        this.maxHeightLayer = 0;

        this.cellHeights = GetCellHeightsForHeightMarkupMap(heightMarkupMap);
        this.cellSize = heightMarkupMap.cellSize;

        // Must run before RefreshInvalidPositions, because the invalid pass reads MinHeightLayer
        // to decide how far to scan.
        this.CacheMinAndMaxHeight();

        this.RefreshInvalidPositions();
    }

    /// <summary>
    /// Gets the height of the whole bump map in unity units.
    /// Note that because we have tiles, the height should be an integer amount of tiles tall.
    /// </summary>
    /// <value>The height.</value>
    public override int Height
    {
        get { return Mathf.CeilToInt(this.cellHeights.GetLength(1) * cellSize.y); }
    }

    /// <summary>
    /// Gets the width of the whole bump map in unity units.
    /// </summary>
    /// <value>The width.</value>
    public override int Width
    {
        get { return Mathf.CeilToInt(this.cellHeights.GetLength(0) * cellSize.x); }
    }

    public override int MaxHeightLayer
    {
        get { return Mathf.RoundToInt(this.maxHeightLayer); }
    }

    public override int MinHeightLayer
    {
        get { return Mathf.RoundToInt(this.minHeightLayer); }
    }

    public override float GetHeightLayerAtWorldPoint(TopDown2DVector point)
    {
        Vector2 tilemapCoordinates = this.ConvertToHeightMarkupMapCoordinates(point);
        return this.GetHeightLayerAtCoordinate(tilemapCoordinates);
    }

    public override void RefreshInvalidPositions()
    {
        for (int x = 0; x < this.cellHeights.GetLength(0); x++)
        {
            // Scans each column top row first, so a cell's own result is written only after every
            // taller cell below it in the column has already had its turn to change it.
            for (int y = this.cellHeights.GetLength(1) - 1; y >= 0; y--)
            {
                Vector2Int cell = new Vector2Int(x, y);
                CellHeight currentCellHeight = this.cellHeights[x, y];

                float currentCellTop = currentCellHeight.High;
                float heightDifferenceToMinimum = currentCellTop - this.MinHeightLayer;
                // A cell whose top is N layers above the map minimum can hide at most N rows above
                // it. For example, a top of 3 with a minimum of 0 checks rows y+1 to y+3.
                for (int check = 1; check <= heightDifferenceToMinimum; check++)
                {
                    Vector2Int positionToCheck = cell + (Vector2Int.up * check);

                    if (positionToCheck.y >= this.cellHeights.GetLength(1))
                    {
                        // Locations higher than the height map don't invalid anything.
                        break;
                    }

                    CellHeight cellAbove = this.cellHeights[positionToCheck.x, positionToCheck.y];
                    float aboveCellHigh = cellAbove.High;

                    // The positions only get invalidated if the cell above exists.
                    if (currentCellTop - check >= aboveCellHigh && aboveCellHigh != -5f)
                    {
                        // An exact match means the row above sits at the far edge of what this
                        // cell covers, so it is handled as the ending cell rather than a middle
                        // one.
                        if (currentCellTop - check == aboveCellHigh)
                        {
                            // The above height is the same as the current one, so we need to mark the current one as
                            // closed.
                            currentCellHeight.MakeEndingCellInvalid(ref cellAbove);
                        }
                        else
                        {
                            currentCellHeight.MakeMiddleCellInvalid(ref cellAbove);
                        }

                        // CellHeight is a class and the Make methods may swap in a new object
                        // through ref, so the result must be written back into the array.
                        this.cellHeights[positionToCheck.x, positionToCheck.y] = cellAbove;
                    }
                }

                // Runs on the cell itself after its upward scan, so a diagonal can also mark its
                // own low side invalid.
                currentCellHeight.MakeStartingCellInvalid(ref currentCellHeight);
                this.cellHeights[x, y] = currentCellHeight;
            }
        }
    }

    public override bool IsCoordinateInBounds(Vector2 coordinate)
    {
        Vector3 dimensions = new Vector3(this.Width, this.Height, 0);
        Bounds heightmapBounds = new Bounds(this.WorldOrigin + (dimensions * 0.5f), dimensions);
        return heightmapBounds.Contains(coordinate);
    }

    public override Texture2D GenerateTexture()
    {
        Color[] colors = new Color[this.Width * this.Height];
        for (int y = 0; y < this.Height; y++)
        {
            for (int x = 0; x < this.Width; x++)
            {
                int index = (y * this.Width) + x;
                Vector2Int pixel = new Vector2Int(x, y);
                // Each pixel is sampled at its integer world coordinate, so one pixel stands for
                // one world unit, not one tile.
                float heightInPixel = this.GetHeightLayerAtWorldPoint(new TopDown2DVector(pixel, 0));

                Color pixelColor = Color.cyan;
                // Cells marked with -5 are drawn red so hidden ground stands out from the
                // grayscale heights.
                if (!Mathf.Approximately(heightInPixel, -5f))
                {
                    // Maps the height onto 0..1 between the cached minimum and maximum. If both
                    // are equal, the divisor is zero.
                    float color = Mathf.Min((heightInPixel - this.MinHeightLayer) / (this.MaxHeightLayer - this.MinHeightLayer), 1f);
                    pixelColor = new Color(color, color, color, 1f);
                }
                else
                {
                    pixelColor = Color.red;
                }

                colors[index] = pixelColor;
            }
        }

        Texture2D texture = new Texture2D(this.Width, this.Height, TextureFormat.RGBA32, false);
        texture.SetPixels(colors);
        texture.filterMode = FilterMode.Point;
        texture.Apply();

        return texture;
    }

    /// <summary>
    /// Gets the height layer at the given coordinates. The Coordinates are in tilemap space. The magic number 0,0 is
    /// the bottom left of the tilemap.
    /// </summary>
    /// <returns>The height at coordinate.</returns>
    /// <param name="coordinates">Coordinates.</param>
    private float GetHeightLayerAtCoordinate(Vector2 coordinates)
    {
        Vector2Int floorCoordinate = Vector2Int.FloorToInt(coordinates);
        // The fractional part of the coordinate is the position inside the tile, 0..1 on each
        // axis, and it is used as the UV.
        Vector2 tileUV = coordinates.Frac();

        if (floorCoordinate.x >= this.cellHeights.GetLength(0) ||
           floorCoordinate.y >= this.cellHeights.GetLength(1) ||
           floorCoordinate.x < 0 ||
           floorCoordinate.y < 0)
        {
            string.Format(
                "Trying to GetHeight at Tile coordinate that's out of bounds. Position [{0}], Out of bounds: W = [{1} H = {2}.",
                    floorCoordinate,
                    this.Width,
                    this.Height);
            // Points outside the grid and null cells both read as height 0 instead of throwing.
            return 0f;
        }

        CellHeight cellHeight = this.cellHeights[floorCoordinate.x, floorCoordinate.y];
        if (cellHeight == null)
        {
            return 0f;
        }

        float height = cellHeight.CalculateHeightAtUV(tileUV);
        return height;
    }

    private Vector2 ConvertToHeightMarkupMapCoordinates(TopDown2DVector position)
    {
        Vector2 positionFromOrigin2D = position.GameSpaceXY - (Vector2)this.WorldOrigin;
        // Converts to tile units. For example, with a cell size of 0.5, an offset of 3 world units
        // gives tile coordinate 6.
        Vector3 cellPosition = new Vector3(positionFromOrigin2D.x / this.cellSize.x, positionFromOrigin2D.y / this.cellSize.y);

        return cellPosition;
    }

    private void CacheMinAndMaxHeight()
    {
        // Starts from the opposite extremes so the first cell always replaces both values. With an
        // empty grid they stay at these extremes.
        float maxHeight = float.MinValue;
        float minHeight = float.MaxValue;

        for (int x = 0; x < this.cellHeights.GetLength(0); x++)
        {
            for (int y = 0; y < this.cellHeights.GetLength(1); y++)
            {
                CellHeight cellHeight = cellHeights[x, y];
                float currentHigh = cellHeight.High;
                if (currentHigh > maxHeight)
                {
                    maxHeight = currentHigh;
                }

                float currentLow = cellHeight.Low;
                if (currentLow < minHeight)
                {
                    minHeight = currentLow;
                }
            }
        }

        this.maxHeightLayer = maxHeight;
        this.minHeightLayer = minHeight;
    }

    /// <summary>
    /// Gets the cell heights for height markup map.
    /// </summary>
    /// <returns>The cell heights for height markup map.</returns>
    /// <param name="heightMarkupMap">Height markup map.</param>
    private static CellHeight[,] GetCellHeightsForHeightMarkupMap(Tilemap heightMarkupMap)
    {
        // The array is sized from size, but the loops walk cellBounds and shift by its minimum, so
        // array index 0,0 matches the bottom-left corner of the bounds.
        CellHeight[,] cellHeights = new CellHeight[heightMarkupMap.size.x, heightMarkupMap.size.y];

        for (int x = 0; x < heightMarkupMap.cellBounds.size.x; x++)
        {
            for (int y = 0; y < heightMarkupMap.cellBounds.size.y; y++)
            {
                Vector2Int cellPosition = new Vector2Int(heightMarkupMap.cellBounds.xMin + x, heightMarkupMap.cellBounds.yMin + y);

                CellHeight cell = null;
                // int.MinValue is the result when no tile exists at this x,y. Such positions
                // become EmptyCell, with height 0.
                int depth = heightMarkupMap.GetClosestDepth(cellPosition);
                if (depth != int.MinValue)
                {
                    cell = TileBasedHeightMap.GetCellHeightForPositionInHeightMarkup(
                        heightMarkupMap,
                        new Vector3Int(cellPosition.x, cellPosition.y, depth));
                }
                else
                {
                    cell = new EmptyCell();
                }

                cellHeights[x, y] = cell ?? new EmptyCell();
            }
        }

        return cellHeights;
    }

    /// <summary>
    /// Gets the height of the cell height for position in height markup.
    /// </summary>
    /// <returns>The cell height for position in height markup.</returns>
    /// <param name="heightMarkupMap">Height markup map.</param>
    /// <param name="position">Position.</param>
    private static CellHeight GetCellHeightForPositionInHeightMarkup(Tilemap heightMarkupMap, Vector3Int position)
    {
        CellHeight cellHeight = null;

        try
        {
            HeightMarkupTile tile = (HeightMarkupTile)heightMarkupMap.GetTile(position);
            if (tile is HeightMarkupGroundTile)
            {
                // The tile's depth, its z layer, is used directly as the ground height.
                cellHeight = new SingleHeightCell(position.z);
            }
            else if (tile is HeightMarkupGroundDiagonalTile)
            {
                CellHeight.Rotation rotation = CellHeight.GetRotationFromQuaternion(tile.GetRotation(position, heightMarkupMap));
                cellHeight = new DiagonalGroundCell(tile.GetLowHeight(position, heightMarkupMap), tile.GetHighHeight(position, heightMarkupMap), rotation);
            }
            else if (tile is HeightMarkupRampTile)
            {
                HeightMarkupRampTile rampTile = (HeightMarkupRampTile)tile;
                CellHeight.Rotation rotation = CellHeight.GetRotationFromQuaternion(rampTile.GetRotation(position, heightMarkupMap));
                HeightMarkupRampTile.RampInfo rampInfo = rampTile.GetRampInfo(heightMarkupMap, position);
                cellHeight = new RampCellHeight(tile.GetLowHeight(position, heightMarkupMap), tile.GetHighHeight(position, heightMarkupMap), rotation, rampInfo.TileIndex, rampInfo.Size);
            }
        }
        catch (InvalidCastException)
        {
            // Just ignore any empty cells; they can't be cast as any HeightMarkupTile
        }

        return cellHeight;
    }

    /// <summary>
    /// Shared class for all cell heights
    /// </summary>
    private abstract class CellHeight
    {
        private static readonly Dictionary<Rotation, Quaternion> Rotations;

        public abstract float Low { get; }

        public abstract float High { get; }

        public abstract Rotation CellRotation { get; }

        public abstract void MakeStartingCellInvalid(ref CellHeight cell);

        public abstract void MakeMiddleCellInvalid(ref CellHeight cell);

        public abstract void MakeEndingCellInvalid(ref CellHeight cell);

        protected abstract float CalculateHeightAtUVInternal(Vector2 uv, float low, float high);

        static CellHeight()
        {
            Dictionary<Rotation, Quaternion> rotations = new Dictionary<Rotation, Quaternion>();
            rotations.Add(Rotation.BottomRight, Quaternion.identity);
            rotations.Add(Rotation.BottomLeft, Quaternion.Euler(0, 0, -90));
            rotations.Add(Rotation.TopLeft, Quaternion.Euler(0, 0, -180));
            rotations.Add(Rotation.TopRight, Quaternion.Euler(0, 0, -270));
            CellHeight.Rotations = rotations;
        }

        public enum Rotation
        {
            BottomRight,
            BottomLeft,
            TopLeft,
            TopRight,
        }

        /// <summary>
        /// Matches within 0.01 degrees against the four quarter turns. Any other rotation falls
        /// back to BottomRight.
        /// </summary>
        public static Rotation GetRotationFromQuaternion(Quaternion quaternion)
        {
            foreach (var kvp in Rotations)
            {
                if (Quaternion.Angle(kvp.Value, quaternion) <= 0.01f)
                {
                    return kvp.Key;
                }
            }

            // Continue with a default rotation of 0
            return Rotation.BottomRight;
        }

        public float CalculateHeightAtUV(Vector2 uv)
        {
            // Calculate a transformed UV to account for the CellHeight's rotation
            Vector2 rotatedUV = this.RotateUVs(uv);
            float height = this.CalculateHeightAtUVInternal(rotatedUV, this.Low, this.High);
            return height;
        }

        private Vector2 RotateUVs(Vector2 uv)
        {
            // We need to translate the uv so that 0,0 is the center of the quad. Otherwise, we're going to be
            // rotating a quad with 0,0 as bottom left.
            Vector2 rotatableUV = uv - new Vector2(0.5f, 0.5f);

            // We take the current UVs and rotate them according to the Quad's rotation, but inversely.
            Vector2 rotatedUV = Quaternion.Inverse(Rotations[CellRotation]) * (Vector3)rotatableUV + new Vector3(0.5f, 0.5f);
            return rotatedUV;
        }
    }

    /// <summary>
    /// A CellHeight that has a single, simple height
    /// </summary>
    private class SingleHeightCell : CellHeight
    {
        private float height;

        public SingleHeightCell(float height)
        {
            this.height = height;
        }

        public override float Low
        {
            get { return this.height; }
        }

        public override float High
        {
            get { return this.height; }
        }

        public override Rotation CellRotation
        {
            get { return Rotation.BottomRight; }
        }

        public override void MakeStartingCellInvalid(ref CellHeight cell)
        {
            // Starting positions can't be invalidated
        }

        public override void MakeMiddleCellInvalid(ref CellHeight cell)
        {
            // Replaces the cell above with a flat cell at -5, so every sample there reads as
            // invalid.
            cell = new SingleHeightCell(-5f);
        }

        public override void MakeEndingCellInvalid(ref CellHeight cell)
        {
            this.MakeMiddleCellInvalid(ref cell);
        }

        protected override float CalculateHeightAtUVInternal(Vector2 uv, float low, float high)
        {
            // SingleHeightCells can only have high or low.
            return low;
        }
    }

    /// <summary>
    /// A CellHeight where one corner is high and one is low, with a distinct change.
    /// </summary>
    private class DiagonalGroundCell : CellHeight
    {
        private float low;
        private float high;

        /// <summary>
        /// Which way the cell points.
        /// </summary>
        private Rotation cellRotation;

        public DiagonalGroundCell(float low, float high, Rotation rotation)
        {
            this.low = low;
            this.high = high;
            this.cellRotation = rotation;
        }

        public override float Low
        {
            get { return this.low; }
        }

        public override float High
        {
            get { return this.high; }
        }

        public override Rotation CellRotation
        {
            get { return this.cellRotation; }
        }

        public override void MakeStartingCellInvalid(ref CellHeight cell)
        {
            // Only top-facing diagonals mark their own low half invalid. The low value becomes -5
            // and the high side is kept.
            if (this.CellRotation == Rotation.TopLeft || this.CellRotation == Rotation.TopRight)
            {
                // Here cell is this same object, passed by ref from the caller, so cell.High and
                // cell.CellRotation are this cell's own values.
                cell = new DiagonalGroundCell(-5f, cell.High, cell.CellRotation);
            }
        }

        public override void MakeMiddleCellInvalid(ref CellHeight cell)
        {
            cell = new SingleHeightCell(-5f);
        }

        public override void MakeEndingCellInvalid(ref CellHeight cell)
        {
            // Keeps the low half of the cell above and marks its high half invalid, using this
            // cell's rotation.
            cell = new DiagonalGroundCell(cell.Low, -5f, this.CellRotation);
        }

        protected override float CalculateHeightAtUVInternal(Vector2 uv, float low, float high)
        {
            // The triangular cell ramps from the bottom left of the tile/the low height to the top right and high
            // height. X and Y are flipped because we want it to differ the bottom right to the top left of the tile.
            if (uv.y > uv.x)
            {
                return high;
            }
            else
            {
                return low;
            }
        }
    }

    /// <summary>
    /// A tile that is one step of a multi-tile ramp, where height climbs along v across RampSize
    /// tiles.
    /// </summary>
    private class RampCellHeight : CellHeight
    {
        private int low;
        private int high;

        /// <summary>
        /// Which way the cell points.
        /// </summary>
        private Rotation cellRotation;

        public RampCellHeight(int low, int high, Rotation rotation, int rampIndex, int rampSize)
        {
            this.low = low;
            this.high = high;
            this.cellRotation = rotation;
            this.RampIndex = rampIndex;
            this.RampSize = rampSize;
        }

        public override float Low
        {
            get { return this.low; }
        }

        public override float High
        {
            get { return this.high; }
        }

        public override Rotation CellRotation
        {
            get { return this.cellRotation; }
        }

        private int RampIndex
        {
            get;
            set;
        }

        private int RampSize
        {
            get;
            set;
        }

        public override void MakeStartingCellInvalid(ref CellHeight cell)
        {
            //// Starting positions can't be invalidated
        }

        public override void MakeMiddleCellInvalid(ref CellHeight cell)
        {
        }

        public override void MakeEndingCellInvalid(ref CellHeight cell)
        {
        }

        protected override float CalculateHeightAtUVInternal(Vector2 uv, float low, float high)
        {
            /*First, calculate the percentage based on the ramp rotation and tile .*Then simply lerp from the low to
            * high using that percentage.*/
            float rampOffset = ((float)this.RampIndex / this.RampSize) + (uv.y / this.RampSize);
            return Mathf.Lerp(low, high, rampOffset);
        }
    }

    /// <summary>
    /// Stands in for grid positions with no tile. It always reads as height 0 and never changes
    /// when cells are marked invalid.
    /// </summary>
    private class EmptyCell : CellHeight
    {
        public override float Low
        {
            get
            {
                return 0;
            }
        }

        public override float High
        {
            get
            {
                return 0;
            }
        }

        public override Rotation CellRotation
        {
            get
            {
                return Rotation.BottomRight;
            }
        }

        public override void MakeStartingCellInvalid(ref CellHeight cell)
        {
        }

        public override void MakeMiddleCellInvalid(ref CellHeight cell)
        {
        }

        public override void MakeEndingCellInvalid(ref CellHeight cell)
        {
        }

        protected override float CalculateHeightAtUVInternal(Vector2 uv, float low, float high)
        {
            return High;
        }
    }
}
