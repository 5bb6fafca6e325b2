// Stand-in for the Unity engine's Tilemap: keeps a tile per cell with its sprite, colour, transform
// and flags, grows its bounds as tiles are placed, and runs the tiles' RefreshTile and GetTileData
// as the engine would.
using System.Collections.Generic;

namespace UnityEngine.Tilemaps
{
    /// <summary>
    /// Grid of tiles, one per cell.
    /// </summary>
    public sealed class Tilemap : GridLayout
    {
        private readonly Dictionary<Vector3Int, Cell> cells = new Dictionary<Vector3Int, Cell>();
        private readonly HashSet<Vector3Int> pendingRefresh = new HashSet<Vector3Int>();
        private ITilemap asITilemap;
        private int batchDepth;

        /// <summary>
        /// Lowest corner of the bounds.
        /// </summary>
        public Vector3Int origin { get; set; }

        /// <summary>
        /// Size of the bounds in cells.
        /// </summary>
        public Vector3Int size { get; set; }

        /// <summary>
        /// Bounds of the tilemap in cells: they grow when tiles are placed outside them and shrink only
        /// through <see cref="CompressBounds"/>, <see cref="ResizeBounds"/> or <see cref="ClearAllTiles"/>.
        /// </summary>
        public BoundsInt cellBounds
        {
            get { return new BoundsInt(this.origin, this.size); }
        }

        /// <summary>
        /// Tint of the whole tilemap.
        /// </summary>
        public Color color { get; set; } = Color.white;

        private ITilemap AsITilemap
        {
            get
            {
                if (this.asITilemap == null || this.asITilemap.Owner != this)
                {
                    this.asITilemap = new ITilemap(this);
                }

                return this.asITilemap;
            }
        }

        /// <summary>
        /// Tile at the cell, or null.
        /// </summary>
        public TileBase GetTile(Vector3Int position)
        {
            Cell cell;
            return this.cells.TryGetValue(position, out cell) ? cell.Tile : null;
        }

        /// <summary>
        /// Whether the cell holds a tile.
        /// </summary>
        public bool HasTile(Vector3Int position)
        {
            return this.cells.ContainsKey(position);
        }

        /// <summary>
        /// Places a tile at the cell, or removes it when the tile is null.
        /// </summary>
        public void SetTile(Vector3Int position, TileBase tile)
        {
            this.batchDepth++;
            this.Place(position, tile);
            this.EndBatch();
        }

        /// <summary>
        /// Places each tile at the cell of the same index.
        /// </summary>
        public void SetTiles(Vector3Int[] positionArray, TileBase[] tileArray)
        {
            this.batchDepth++;
            for (int i = 0; i < positionArray.Length; i++)
            {
                this.Place(positionArray[i], tileArray[i]);
            }

            this.EndBatch();
        }

        /// <summary>
        /// Fills the block with the tiles, x first, then y, then z.
        /// </summary>
        public void SetTilesBlock(BoundsInt position, TileBase[] tileArray)
        {
            this.batchDepth++;
            int index = 0;
            for (int z = position.zMin; z < position.zMax; z++)
            {
                for (int y = position.yMin; y < position.yMax; y++)
                {
                    for (int x = position.xMin; x < position.xMax && index < tileArray.Length; x++)
                    {
                        this.Place(new Vector3Int(x, y, z), tileArray[index++]);
                    }
                }
            }

            this.EndBatch();
        }

        /// <summary>
        /// Removes every tile and empties the bounds.
        /// </summary>
        public void ClearAllTiles()
        {
            this.cells.Clear();
            this.pendingRefresh.Clear();
            this.origin = Vector3Int.zero;
            this.size = Vector3Int.zero;
        }

        /// <summary>
        /// Shrinks the bounds to the cells that hold tiles.
        /// </summary>
        public void CompressBounds()
        {
            if (this.cells.Count == 0)
            {
                this.origin = Vector3Int.zero;
                this.size = Vector3Int.zero;
                return;
            }

            bool first = true;
            Vector3Int min = Vector3Int.zero;
            Vector3Int max = Vector3Int.zero;
            foreach (Vector3Int position in this.cells.Keys)
            {
                min = first ? position : Min(min, position);
                max = first ? position : Max(max, position);
                first = false;
            }

            this.origin = min;
            this.size = max - min + Vector3Int.one;
        }

        /// <summary>
        /// Applies <see cref="origin"/> and <see cref="size"/>: tiles outside them are removed.
        /// </summary>
        public void ResizeBounds()
        {
            BoundsInt bounds = this.cellBounds;
            List<Vector3Int> outside = new List<Vector3Int>();
            foreach (Vector3Int position in this.cells.Keys)
            {
                if (!bounds.Contains(position))
                {
                    outside.Add(position);
                }
            }

            foreach (Vector3Int position in outside)
            {
                this.cells.Remove(position);
            }
        }

        /// <summary>
        /// Takes the tile data of the cell's tile again.
        /// </summary>
        public void RefreshTile(Vector3Int position)
        {
            if (this.batchDepth > 0)
            {
                this.pendingRefresh.Add(position);
            }
            else
            {
                this.UpdateCell(position);
            }
        }

        /// <summary>
        /// Takes the tile data of every cell again.
        /// </summary>
        public void RefreshAllTiles()
        {
            foreach (Vector3Int position in new List<Vector3Int>(this.cells.Keys))
            {
                this.UpdateCell(position);
            }
        }

        /// <summary>
        /// Transform of the sprite in the cell, as its tile data set it.
        /// </summary>
        public Matrix4x4 GetTransformMatrix(Vector3Int position)
        {
            Cell cell;
            return this.cells.TryGetValue(position, out cell) ? cell.Data.transform : Matrix4x4.identity;
        }

        private void Place(Vector3Int position, TileBase tile)
        {
            TileBase oldTile = this.GetTile(position);
            if (tile == null)
            {
                this.cells.Remove(position);
            }
            else
            {
                this.cells[position] = new Cell { Tile = tile, Data = NewTileData() };
                this.GrowBounds(position);
            }

            if (oldTile != null && oldTile != tile)
            {
                oldTile.RefreshTile(position, this.AsITilemap);
            }

            if (tile != null)
            {
                tile.RefreshTile(position, this.AsITilemap);
            }
        }

        private void EndBatch()
        {
            this.batchDepth--;
            if (this.batchDepth > 0)
            {
                return;
            }

            List<Vector3Int> positions = new List<Vector3Int>(this.pendingRefresh);
            this.pendingRefresh.Clear();
            foreach (Vector3Int position in positions)
            {
                this.UpdateCell(position);
            }
        }

        private void UpdateCell(Vector3Int position)
        {
            Cell cell;
            if (!this.cells.TryGetValue(position, out cell))
            {
                return;
            }

            TileData data = NewTileData();
            cell.Tile.GetTileData(position, this.AsITilemap, ref data);
            cell.Data = data;
            this.cells[position] = cell;
        }

        private void GrowBounds(Vector3Int position)
        {
            Vector3Int currentSize = this.size;
            if (currentSize.x <= 0 || currentSize.y <= 0 || currentSize.z <= 0)
            {
                this.origin = position;
                this.size = Vector3Int.one;
                return;
            }

            Vector3Int min = Min(this.origin, position);
            Vector3Int max = Max(this.origin + currentSize - Vector3Int.one, position);
            this.origin = min;
            this.size = max - min + Vector3Int.one;
        }

        private static Vector3Int Min(Vector3Int a, Vector3Int b)
        {
            return new Vector3Int(Mathf.Min(a.x, b.x), Mathf.Min(a.y, b.y), Mathf.Min(a.z, b.z));
        }

        private static Vector3Int Max(Vector3Int a, Vector3Int b)
        {
            return new Vector3Int(Mathf.Max(a.x, b.x), Mathf.Max(a.y, b.y), Mathf.Max(a.z, b.z));
        }

        private static TileData NewTileData()
        {
            return new TileData { color = Color.white, transform = Matrix4x4.identity };
        }

        private struct Cell
        {
            public TileBase Tile;
            public TileData Data;
        }
    }
}
