// Stand-in for the Unity engine's Grid: holds the cell size and gap of the tilemaps under it.
namespace UnityEngine
{
    /// <summary>
    /// Cell layout shared by the tilemaps under this object.
    /// </summary>
    public sealed class Grid : GridLayout
    {
        /// <summary>
        /// Size of a cell.
        /// </summary>
        public new Vector3 cellSize { get; set; } = new Vector3(1f, 1f, 0f);

        /// <summary>
        /// Gap between cells.
        /// </summary>
        public new Vector3 cellGap { get; set; }
    }
}
