/*
 * Builds a grid of per-cell height shapes from a compiled height markup map and answers height
 * queries against it. The constructor turns each tile into a flat, diagonal, ramp or empty cell,
 * caches the lowest Low and highest High, then runs RefreshInvalidPositions, which sets cells
 * covered by taller cells further down the grid to InvalidHeightLayer. A world point becomes
 * fractional cell coordinates: the integer part picks the cell, and the part inside the cell
 * becomes a UV that the cell rotates and maps to a height. GenerateTexture samples the same lookup
 * to draw a greyscale preview with invalid positions in red.
 */
using System;
using System.Collections.Generic;
using MelbeTiaGames.Tools;
using UnityEngine;
using UnityEngine.Tilemaps;

[Serializable]
public class CompiledHeightMarkupMapBasedHeightmap : HeightMap
{
    /// <summary>
    /// Indexed [x, y] from the markup bounds' minimum corner; each slot the builder visits gets a
    /// cell object, with EmptyCell for blank tiles.
    /// </summary>
    private CellHeight[,] cellHeights;
    /// <summary>
    /// Cached as floats by CacheMinAndMaxHeight; the public properties round them to whole layers.
    /// </summary>
    private float maxHeightLayer;
    private float minHeightLayer;
    /// <summary>
    /// World units per cell on x and y, used to convert between world distances and cell
    /// coordinates.
    /// </summary>
    private Vector3 cellSize;

    public CompiledHeightMarkupMapBasedHeightmap(Vector3 worldOrigin, CompiledHeightMarkupMap heightMarkupMap)
        : base(worldOrigin)
    {
        this.maxHeightLayer = 0;

        this.cellHeights = GetCellHeightsForHeightMarkupMap(heightMarkupMap);
        this.cellSize = heightMarkupMap.CellSize;

        // Must run before RefreshInvalidPositions: the minimum is taken before any cell is set to
        // InvalidHeightLayer, and the invalidation pass uses MinHeightLayer to decide how many
        // rows each cell reaches up.
        this.CacheMinAndMaxHeight();
        this.RefreshInvalidPositions();
    }

    public override int Height
    {
        get
        {
            // Size in world units, rounded up: 7 rows with a cell height of 0.5 give 3.5, reported
            // as 4.
            return Mathf.CeilToInt(this.cellHeights.GetLength(1) * this.cellSize.y);
        }
    }

    public override int Width
    {
        get
        {
            return Mathf.CeilToInt(this.cellHeights.GetLength(0) * this.cellSize.x);
        }
    }

    public override int MaxHeightLayer
    {
        get
        {
            // Rounded to the nearest whole layer, so fractional heights from the cells are
            // reported as integers.
            return Mathf.RoundToInt(this.maxHeightLayer);
        }
    }

    public override int MinHeightLayer
    {
        get
        {
            return Mathf.RoundToInt(this.minHeightLayer);
        }
    }

    public override float GetHeightLayerAtWorldPoint(TopDown2DVector point)
    {
        // The coordinate stays fractional so the lookup can find both the cell and the position
        // inside it.
        Vector2 localCoordinate = this.ConvertTopDown2DToHeightMapCell(point);

        return this.GetHeightLayerAtCell(localCoordinate);
    }

    /// <summary>
    /// Refreshes the invalid positions for all tiles.
    /// 
    /// For each cell in the heightmap, the cells above it that it covers are marked as invalid,
    /// so that those positions can't be found in the world.
    /// </summary>
    public override void RefreshInvalidPositions()
    {
        // Each column is handled on its own, with rows visited from the top down, so a cell higher
        // in the column has already had its own starting-cell step applied when a lower cell
        // reaches it.
        for (int x = 0; x < this.cellHeights.GetLength(0); ++x)
        {
            for (int y = this.cellHeights.GetLength(1) - 1; y >= 0; --y)
            {
                Vector2Int currentPosition = new Vector2Int(x, y);
                CellHeight currentCell = this.cellHeights[x, y];
                var currentCellHeightLayer = currentCell.High;
                // Number of rows this cell can cover above itself: with MinHeightLayer 0, a cell
                // whose High is 3 checks the three rows above it.
                var heightOffset = currentCellHeightLayer - this.MinHeightLayer;
                for (int upTo = 1; upTo <= heightOffset; ++upTo)
                {
                    // Get position of the tile above us, upTo
                    var positionAbove = currentPosition + Vector2Int.up * upTo;
                    if (positionAbove.y >= this.cellHeights.GetLength(1))
                    {
                        // We've reached the bounds on the texture above us
                        break;
                    }

                    var cellAbove = this.cellHeights[positionAbove.x, positionAbove.y];
                    var aboveCellHeightLayer = cellAbove.High;
                    // A cell above is covered only when its top is no higher than this cell's top
                    // minus the rows between them, and cells already at InvalidHeightLayer are
                    // left alone. Example: High 3 at upTo 1 covers any cell above with High 2 or
                    // less.
                    if (currentCellHeightLayer - upTo >= aboveCellHeightLayer && aboveCellHeightLayer != InvalidHeightLayer)
                    {
                        // The row where the drop exactly meets the cell above's top ends the
                        // covered run and gets the ending treatment; rows strictly below the line
                        // get the middle treatment. Example: High 3 at upTo 2 against an above
                        // High of 1 is an ending cell, while at upTo 1 against an above High of 0
                        // it is a middle cell.
                        if (currentCellHeightLayer - upTo == aboveCellHeightLayer)
                        {
                            // The current cell's type decides what replacement the covered cell
                            // receives, passed back through the ref argument.
                            currentCell.MakeEndingCellInvalid(ref cellAbove);
                        }
                        else
                        {
                            currentCell.MakeMiddleCellInvalid(ref cellAbove);
                        }

                        // The ref call may have swapped in a new object, so the result is written
                        // back into the grid.
                        this.cellHeights[positionAbove.x, positionAbove.y] = cellAbove;
                    }
                }

                // Applied to the cell itself after its covering pass; only some cell types change
                // here.
                currentCell.MakeStartingCellInvalid(ref currentCell);
                // Written back because the starting step can replace currentCell with a new
                // object.
                this.cellHeights[x, y] = currentCell;
            }
        }
    }

    public override bool IsCoordinateInBounds(Vector2 coordinate)
    {
        // The box starts at WorldOrigin and spans Width by Height world units; the Vector2 is
        // widened to a Vector3 with z 0 for Contains.
        Vector3 Size = new Vector3(this.Width, this.Height);
        Bounds boundsLocal = new Bounds(this.WorldOrigin + (Size * 0.5f), Size);
        return boundsLocal.Contains(coordinate);
    }

    public override Texture2D GenerateTexture()
    {
        // One pixel per world unit of Width and Height, filled row by row starting at y = 0.
        Color[] textureData = new Color[this.Width * this.Height];

        for (int y = 0; y < this.Height; ++y)
        {
            for (int x = 0; x < this.Width; ++x)
            {
                int textureIndex = y * this.Width + x;
                var texturePosition = new Vector2Int(x, y);
                // The pixel position divided by the cell size becomes the cell coordinate passed
                // to the same lookup used for world points.
                var samplePoint = new Vector3(texturePosition.x / this.cellSize.x, texturePosition.y / this.cellSize.y);
                var currentHeight = this.GetHeightLayerAtCell(samplePoint);
                Color color = Color.cyan;
                // InvalidHeightLayer pixels are painted red; valid heights become grey by their
                // place between MinHeightLayer and MaxHeightLayer, capped at white. Example: min
                // 0, max 4 and height 2 give a grey of 0.5.
                if (!Mathf.Approximately(currentHeight, InvalidHeightLayer))
                {
                    float normalized = Mathf.Min(((float)(currentHeight - this.MinHeightLayer)) / (this.MaxHeightLayer - this.MinHeightLayer), 1);
                    color = new Color(normalized, normalized, normalized, 1);
                }
                else
                {
                    color = Color.red;
                }

                textureData[textureIndex] = color;
            }
        }

        // Point filtering keeps each cell's colour sharp instead of blending neighbours; Apply
        // uploads the pixel array.
        var heightmapTexture = new Texture2D(this.Width, this.Height, TextureFormat.RGBA32, false);
        heightmapTexture.SetPixels(textureData);
        heightmapTexture.filterMode = FilterMode.Point;
        heightmapTexture.Apply();

        return heightmapTexture;
    }

    private float GetHeightLayerAtCell(Vector2 coordinates)
    {
        // Flooring picks the cell: (2.25, 3.75) lands in cell (2, 3). Negative values floor
        // downward, so -0.5 becomes -1 and is rejected below.
        var coordinate = Vector2Int.FloorToInt(coordinates);

        if (coordinate.x >= this.cellHeights.GetLength(0)
            || coordinate.y >= this.cellHeights.GetLength(1)
            || coordinate.x < 0
            || coordinate.y < 0)
        {
            // Outside the grid the height is 0 rather than InvalidHeightLayer.
            return 0;
        }

        CellHeight height = this.cellHeights[coordinate.x, coordinate.y];
        // Unfilled slots also read as height 0.
        if (height == null)
        {
            return 0;
        }

        // The position inside the cell, taken from Frac, becomes the UV the cell shape samples.
        var uv = (Vector2)coordinates.Frac();

        // Czech your cell type to determined height value
        return height.CalculateHeightAtUV(uv);
    }

    private Vector2 ConvertTopDown2DToHeightMapCell(TopDown2DVector position)
    {
        // Example: origin (10, 0), cell size 0.5 and point (11, 1) give (1, 1) after the
        // subtraction and cell coordinate (2, 2) after the division.
        Vector2 adjusted = position.GameSpaceXY - (Vector2)this.WorldOrigin;
        return new Vector3(adjusted.x / this.cellSize.x, adjusted.y / this.cellSize.y);
    }

    private void CacheMinAndMaxHeight()
    {
        // Seeds that any real value replaces; the maximum comes from each cell's High and the
        // minimum from each cell's Low, so EmptyCell entries pull both toward 0.
        float max = float.MinValue;
        float min = float.MaxValue;
        for (int x = 0; x < this.cellHeights.GetLength(0); ++x)
        {
            for (int y = 0; y < this.cellHeights.GetLength(1); ++y)
            {
                var cellHeight = this.cellHeights[x, y];

                // Max
                var high = cellHeight.High;
                if (high > max)
                {
                    max = high;
                }

                // Min
                var low = cellHeight.Low;
                if (low < min)
                {
                    min = low;
                }
            }
        }

        this.maxHeightLayer = max;
        this.minHeightLayer = min;
    }

    private static CellHeight[,] GetCellHeightsForHeightMarkupMap(CompiledHeightMarkupMap heightMarkupMap)
    {
        CellHeight[,] cellHeights = new CellHeight[heightMarkupMap.Size.x, heightMarkupMap.Size.y];

        var bounds = heightMarkupMap.Bounds;

        // Traverse by cell to avoid iterating over undefined bounds
        for (int x = 0; x < bounds.size.x; ++x)
        {
            for (int y = 0; y < bounds.size.y; ++y)
            {
                // Array indices start at zero while markup cells start at the bounds' minimum
                // corner, so this offset maps between them.
                var cellPosition = new Vector2Int(bounds.xMin + x, bounds.yMin + y);
                CellHeight height = null;

                var tileData = heightMarkupMap.GetTileDataAtCell(cellPosition);
                if (!tileData.IsEmpty)
                {
                    // The tile's Height is passed as z and becomes a flat cell's height.
                    height = GetCellHeightForPositionInHeightMarkup(heightMarkupMap, new Vector3Int(cellPosition.x, cellPosition.y, tileData.Height));
                }
                else
                {
                    // Blank tiles get an EmptyCell, which reads as height 0.
                    height = new EmptyCell();
                }

                cellHeights[x, y] = height;
            }
        }

        return cellHeights;
    }

    private static CellHeight GetCellHeightForPositionInHeightMarkup(CompiledHeightMarkupMap heightMarkupMap, Vector3Int position)
    {
        CompiledHeightMarkupTile tileData = heightMarkupMap.GetTileDataAtCell(position.GetXY());

        // Checks run flat, then diagonal, then ramp, so a tile flagged as both diagonal and ramp
        // becomes a diagonal cell.
        if (!tileData.IsDiagonal && !tileData.IsRamp)
        {
            return new SingleHeightCell(position.z);
        }
        else if (tileData.IsDiagonal)
        {
            var rotation = CellHeight.GetRotationFromCompiledRotation(tileData.TileRotation);
            return new DiagonalGroundCell(
                tileData.LowHeight,
                tileData.Height,
                rotation);
        }
        else if (tileData.IsRamp)
        {
            var rotation = CellHeight.GetRotationFromCompiledRotation(tileData.TileRotation);
            return new RampCellHeight(
                tileData.LowHeight,
                tileData.Height,
                rotation,
                tileData.RampIndex,
                tileData.RampSize
                );
        }
        else
        {
            return null;
        }
    }

    /// <summary>
    /// Internal classes that represent each cell and their heights. These classes are uninstantiable
    /// publically, and are only accessible via the enclosing heightmap.
    /// </summary>
    private abstract class CellHeight
    {
        /// <summary>
        /// Each value maps to a turn about Z in the table below: 0, -90, -180 and -270 degrees.
        /// </summary>
        public enum Rotation
        {
            BottomRight,
            BottomLeft,
            TopLeft,
            TopRight,
        }

        private static readonly Dictionary<Rotation, Quaternion> Rotations = new Dictionary<Rotation, Quaternion>
        {
            { Rotation.BottomRight, Quaternion.identity },
            { Rotation.BottomLeft, Quaternion.Euler(0, 0, -90) },
            { Rotation.TopLeft, Quaternion.Euler(0, 0, -180) },
            { Rotation.TopRight, Quaternion.Euler(0, 0, -270) }
        };

        // The compiled version has a different enum due to the size of the enum in memory, so we convert it here.
        private static readonly Dictionary<Rotation, CompiledHeightMarkupTile.Rotation> CompiledRotationToRotation = new Dictionary<Rotation, CompiledHeightMarkupTile.Rotation>()
        {
            { Rotation.BottomRight, CompiledHeightMarkupTile.Rotation.BottomRight },
            { Rotation.BottomLeft, CompiledHeightMarkupTile.Rotation.BottomLeft },
            { Rotation.TopLeft, CompiledHeightMarkupTile.Rotation.TopLeft },
            { Rotation.TopRight, CompiledHeightMarkupTile.Rotation.TopRight },
        };

        public abstract float Low { get; }

        public abstract float High { get; }

        public abstract Rotation CellRotation { get; }

        public abstract void MakeStartingCellInvalid(ref CellHeight cell);

        public abstract void MakeMiddleCellInvalid(ref CellHeight cell);

        public abstract void MakeEndingCellInvalid(ref CellHeight cell);

        /// <summary>
        /// Searches the table by value; any compiled rotation not listed falls back to BottomRight.
        /// </summary>
        public static Rotation GetRotationFromCompiledRotation(CompiledHeightMarkupTile.Rotation compiledRotation)
        {
            foreach (var kvp in CompiledRotationToRotation)
            {
                if (kvp.Value == compiledRotation)
                {
                    return kvp.Key;
                }
            }

            return Rotation.BottomRight;
        }

        public float CalculateHeightAtUV(Vector2 uv)
        {
            // Get a new UV to account for rotation
            var uvRotated = this.RotateUVs(uv);
            
            // Get the low and high to lerp between
            return this.CalculateHeightAtUVInternal(uvRotated, this.Low, this.High);
        }

        private Vector2 RotateUVs(Vector2 uv)
        {
            // Move the UV to the center, rotate, then bring it back to the origin
            var offsetToOrigin = uv - new Vector2(0.5f, 0.5f);
            // The inverse rotation undoes the cell's rotation, so subclasses read the UV in the
            // BottomRight layout. Example for TopLeft: (0.2, 0.3) offsets to (-0.3, -0.2), turns
            // 180 degrees to (0.3, 0.2) and returns as (0.8, 0.7).
            return Quaternion.Inverse(Rotations[this.CellRotation]) * new Vector3(offsetToOrigin.x, offsetToOrigin.y) + new Vector3(0.5f, 0.5f);
        }

        protected abstract float CalculateHeightAtUVInternal(Vector2 uv, float low, float high);
    }

    /// <summary>
    /// Flat cell: one height for Low and High at every UV, with no rotation.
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
            get
            {
                return this.height;
            }
        }

        public override float High
        {
            get
            {
                return this.height;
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
            // No can do, gotta be at least one playable collider
        }

        public override void MakeMiddleCellInvalid(ref CellHeight cell)
        {
            // Rows covered by a flat cell become flat invalid cells, both in the middle and at the
            // end of the covered run.
            cell = new SingleHeightCell(HeightMap.InvalidHeightLayer);
        }

        public override void MakeEndingCellInvalid(ref CellHeight cell)
        {
            this.MakeMiddleCellInvalid(ref cell);
        }

        protected override float CalculateHeightAtUVInternal(Vector2 uv, float low, float high)
        {
            return low;
        }
    }

    /// <summary>
    /// Cell split along the diagonal from (0, 0) to (1, 1) of its rotated frame: the side where v
    /// is above u reads High, the rest reads Low.
    /// </summary>
    private class DiagonalGroundCell : CellHeight
    {
        private float low;
        private float high;

        private Rotation cellRotation;

        public DiagonalGroundCell(float low, float high, Rotation rotation)
        {
            this.low = low;
            this.high = high;
            this.cellRotation = rotation;
        }

        public override float Low
        {
            get
            {
                return this.low;
            }
        }

        public override float High
        {
            get
            {
                return this.high;
            }
        }

        public override Rotation CellRotation
        {
            get
            {
                return this.cellRotation;
            }
        }

        public override void MakeStartingCellInvalid(ref CellHeight cell)
        {
            // If it's the ground, we compare from the adjacent to it, which will be flat and not invalid.
            if (this.CellRotation == Rotation.TopLeft || this.CellRotation == Rotation.TopRight)
            {
                // Here cell is this cell itself, passed in by RefreshInvalidPositions; only Low
                // turns invalid, so the High half still reads normally.
                cell = new DiagonalGroundCell(HeightMap.InvalidHeightLayer, cell.High, cell.CellRotation);
            }
        }

        public override void MakeMiddleCellInvalid(ref CellHeight cell)
        {
            cell = new SingleHeightCell(HeightMap.InvalidHeightLayer);
        }

        public override void MakeEndingCellInvalid(ref CellHeight cell)
        {
            // At the end of the covered run, the covered cell keeps its Low, its High becomes
            // InvalidHeightLayer, and it takes this cell's rotation rather than its own.
            cell = new DiagonalGroundCell(cell.Low, HeightMap.InvalidHeightLayer, this.CellRotation);
        }

        protected override float CalculateHeightAtUVInternal(Vector2 uv, float low, float high)
        {
            // Example: a rotated UV of (0.2, 0.6) has v above u and returns high; points on the
            // diagonal return low.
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
    /// Ramp slice: RampIndex picks which of RampSize cells along the ramp this is, and the height
    /// rises across it with v.
    /// </summary>
    private class RampCellHeight : CellHeight
    {
        private int low;
        private int high;

        private Rotation cellRotation;

        public RampCellHeight(int low, int high, Rotation rotation, byte rampIndex, byte rampSize)
        {
            this.low = low;
            this.high = high;
            this.cellRotation = rotation;

            this.RampIndex = rampIndex;
            this.RampSize = rampSize;
        }

        public override float Low
        {
            get
            {
                return this.low;
            }
        }

        public override float High
        {
            get
            {
                return this.high;
            }
        }

        public override Rotation CellRotation
        {
            get
            {
                return this.cellRotation;
            }
        }

        private byte RampIndex { get; set; }

        private byte RampSize { get; set; }

        /// <summary>
        /// Ramps neither change themselves nor cover cells above during the invalidation pass.
        /// </summary>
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
            // Example: index 1 of 4 at v 0.5 gives 0.25 + 0.125 = 0.375, so a ramp from 2 to 6
            // reads 3.5. Lerp clamps the factor, keeping the result between low and high.
            var normalizedHeight = (float)RampIndex / (float)RampSize + (uv.y / RampSize);
            return Mathf.Lerp(low, high, normalizedHeight);
        }
    }

    /// <summary>
    /// Blank cell: height 0 everywhere, and when it is the lower cell nothing above it or in it
    /// changes.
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
            // Do nothing
        }

        public override void MakeMiddleCellInvalid(ref CellHeight cell)
        {
            // Do nothing
        }

        public override void MakeEndingCellInvalid(ref CellHeight cell)
        {
            // Do nothing
        }

        protected override float CalculateHeightAtUVInternal(Vector2 uv, float low, float high)
        {
            return this.High;
        }
    }
}
