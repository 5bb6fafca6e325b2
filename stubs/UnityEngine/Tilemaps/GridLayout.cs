// Stand-in for the Unity engine's GridLayout: cell to world conversion through the parent Grid's
// cell size and gap and this object's transform.
namespace UnityEngine
{
    /// <summary>
    /// Base of <see cref="Grid"/> and <see cref="Tilemaps.Tilemap"/>: maps cells to positions.
    /// </summary>
    public class GridLayout : Behaviour
    {
        /// <summary>
        /// Size of a cell, taken from the Grid on this object or a parent ((1, 1, 0) without one).
        /// </summary>
        public Vector3 cellSize
        {
            get
            {
                Grid grid = this.GetComponentInParent<Grid>();
                return grid != null ? grid.cellSize : new Vector3(1f, 1f, 0f);
            }
        }

        /// <summary>
        /// Gap between cells, taken from the Grid on this object or a parent.
        /// </summary>
        public Vector3 cellGap
        {
            get
            {
                Grid grid = this.GetComponentInParent<Grid>();
                return grid != null ? grid.cellGap : Vector3.zero;
            }
        }

        /// <summary>
        /// World position of the cell's lower corner.
        /// </summary>
        public Vector3 CellToWorld(Vector3Int cellPosition)
        {
            Vector3 step = this.cellSize + this.cellGap;
            Vector3 local = new Vector3(cellPosition.x * step.x, cellPosition.y * step.y, cellPosition.z * step.z);
            return this.transform.TransformPoint(local);
        }

        /// <summary>
        /// Cell that holds the world position.
        /// </summary>
        public Vector3Int WorldToCell(Vector3 worldPosition)
        {
            Vector3 step = this.cellSize + this.cellGap;
            Vector3 local = this.transform.InverseTransformPoint(worldPosition);
            return new Vector3Int(
                step.x != 0f ? Mathf.FloorToInt(local.x / step.x) : 0,
                step.y != 0f ? Mathf.FloorToInt(local.y / step.y) : 0,
                step.z != 0f ? Mathf.FloorToInt(local.z / step.z) : 0);
        }

        /// <summary>
        /// World position of the cell's centre.
        /// </summary>
        public Vector3 GetCellCenterWorld(Vector3Int position)
        {
            Vector3 size = this.cellSize;
            Vector3 step = size + this.cellGap;
            Vector3 local = new Vector3(
                position.x * step.x + size.x * 0.5f,
                position.y * step.y + size.y * 0.5f,
                position.z * step.z);
            return this.transform.TransformPoint(local);
        }
    }
}
