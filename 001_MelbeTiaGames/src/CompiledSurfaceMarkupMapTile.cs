using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// This is a cell of a CompiledSurfaceMarkupMap.
/// Surfaces stores a Flag indicating whether the tile exists for a SurfaceID
/// DiagonalSurfaces stores a Flag indicating whether the tile there should be diagonal based on SurfaceID
/// IsEraserTile indicates whether the tile there should be "Eraser", with all bits for a surface removed
/// Each bit corresponds to the sorting Z of a SurfaceID
/// All values set to zero indicate no map data at that tile. This is the expected value of a `new CompiledSurfaceMarkupMapTile()`
/// </summary>
[Serializable]
public struct CompiledSurfaceMarkupMapTile
{
    /// <summary>
    /// Flags indicating whether there's any map data at a tile (type not entirely correct)
    /// </summary>
    [SerializeField]
    private int surfaces;

    /// <summary>
    /// Say if a tile is diagonal for a surface type (type not entirely correct)
    /// </summary>
    [SerializeField]
    private int diagonalSurfaces;

    /// <summary>
    /// Set when the cell held an eraser markup tile; the converter then leaves Surfaces and
    /// DiagonalSurfaces at zero, so an eraser cell is the only non-empty tile with no surface bits.
    /// </summary>
    [SerializeField]
    private bool isEraserTile;

    /// <summary>
    /// So we know if the data tile is empty
    /// </summary>
    private static readonly CompiledSurfaceMarkupMapTile EmptyTile = new CompiledSurfaceMarkupMapTile();

    /// <summary>
    /// Cached version of SurfaceID, for performance reasons, since all maps generated from the tilemap code use it
    /// </summary>
    private static readonly SurfaceID[] AllSurfaceIDs = (SurfaceID[])Enum.GetValues(typeof(SurfaceID));

    /// <summary>
    /// Gets a value indicating whether this instance is an empty tile.
    /// </summary>
    /// <value><c>true</c> if this instance is empty; otherwise, <c>false</c>.</value>
    public bool IsEmpty
    {
        get
        {
            // Compares against a default-constructed tile, so a cell counts as empty only when
            // both masks are zero and the eraser flag is false.
            return this.surfaces == EmptyTile.surfaces &&
                this.diagonalSurfaces == EmptyTile.diagonalSurfaces &&
                this.isEraserTile == EmptyTile.isEraserTile;
        }
    }

    /// <summary>
    /// Gets or sets the surfaces.
    /// </summary>
    /// <value>The surfaces.</value>
    public int Surfaces { get { return this.surfaces; } set { this.surfaces = value; } }

    /// <summary>
    /// Gets or sets the diagonal surfaces.
    /// </summary>
    /// <value>The diagonal surfaces.</value>
    public int DiagonalSurfaces { get { return this.diagonalSurfaces; } set { this.diagonalSurfaces = value; } }

    public bool IsEraserTile { get { return this.isEraserTile; } set { this.isEraserTile = value; } }

    /// <summary>
    /// Gets all the surfaces that are set in Surfaces.
    /// </summary>
    /// <returns>A list of surfaces</returns>
    public List<SurfaceID> GetAllSetSurfaces()
    {
        var surfacesSet = new List<SurfaceID>();
        // Walks the cached enum array, so the returned list follows SurfaceID declaration order,
        // not bit order.
        for (int i = 0; i < AllSurfaceIDs.Length; i++)
        {
            var surfaceID = AllSurfaceIDs[i];
            if (this.IsSurfaceSet(surfaceID))
            {
                surfacesSet.Add(surfaceID);
            }
        }

        return surfacesSet;
    }

    public bool IsSurfaceDiagonal(SurfaceID surfaceID)
    {
        int zForSurface = SurfaceMarkupTile.GetSortingZForSurfaceID(surfaceID);
        // The surface's sorting Z is used as a bit index, so Z must stay within 0..31 for an int
        // mask; for example, Z 3 gives mask 8.
        int bitForSurface = 1 << zForSurface;
        return (this.diagonalSurfaces & bitForSurface) != 0;
    }

    public bool IsSurfaceSet(SurfaceID surfaceID)
    {
        // Uses the same Z-to-bit mapping as IsSurfaceDiagonal, so a surface counts as set exactly
        // when its Z bit is on.
        int zForSurface = SurfaceMarkupTile.GetSortingZForSurfaceID(surfaceID);
        int bitForSurface = 1 << zForSurface;
        return (this.surfaces & bitForSurface) != 0;
    }
}
