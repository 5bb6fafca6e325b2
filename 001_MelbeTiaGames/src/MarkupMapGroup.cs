/*
 * Holds a room's base height and surface tilemaps, plus per-exit height, surface and path
 * tilemaps. It combines them into fresh tilemaps for a chosen set of open exits and a chosen path.
 * The height result starts as a copy of the base height map, and each closed exit's tiles replace
 * whatever occupied their x,y columns. The surface result starts as a copy of the base surface
 * map. Path tiles go in first for directions on the path, then surface tiles for closed exits; any
 * surface eraser tile clears its whole column. Switch-based accessors map a RoomWalls value to the
 * matching field, and inspector buttons relink fields by child name or shift every tilemap.
 */
using System;
using System.Collections.Generic;
using BitStrap;
using MelbeTiaGames.Tools;
using UnityEngine;
using UnityEngine.Tilemaps;

/// <summary>
///     We call this object a Markup Map group because the Height Markup needs to be split between four tilemaps for each
///     exit possibility, plus the Base Tilemap of the room.
///     In addition, the tiles in the Surface Markup Map must happen after the Height Map is created, but the contents of
///     the tilemap need to
///     be combined with the tiles from the Height Markup Map Group.
/// </summary>
public class MarkupMapGroup : RBMonoBehaviour
{
    /// <summary>
    /// The base height and surface maps are what the accessors return for RoomWalls.None; each
    /// direction field pairs with the same-named exit.
    /// </summary>
    [SerializeField] private Tilemap baseHeightTilemap = null;

    [SerializeField] private Tilemap northHeightTilemap = null;

    [SerializeField] private Tilemap eastHeightTilemap = null;

    [SerializeField] private Tilemap southHeightTilemap = null;

    [SerializeField] private Tilemap westHeightTilemap = null;

    [SerializeField] private Tilemap baseSurfaceTilemap = null;

    [SerializeField] private Tilemap northSurfaceTilemap = null;

    [SerializeField] private Tilemap eastSurfaceTilemap = null;

    [SerializeField] private Tilemap southSurfaceTilemap = null;

    [SerializeField] private Tilemap westSurfaceTilemap = null;

    /// <summary>
    /// No base path map exists, so GetPathMarkupMapForExit returns null for RoomWalls.None.
    /// </summary>
    [SerializeField] private Tilemap northPathTilemap = null;

    [SerializeField] private Tilemap eastPathTilemap = null;

    [SerializeField] private Tilemap southPathTilemap = null;

    [SerializeField] private Tilemap westPathTilemap = null;

    /// <summary>
    /// Only read by the ApplyOffset inspector button.
    /// </summary>
    [SerializeField, Header("Debugging")] private Vector3Int offsetToApply = default;

    public Tilemap BaseHeightMarkupMap
    {
        get => this.baseHeightTilemap;
        set => this.baseHeightTilemap = value;
    }

    public Tilemap BaseSurfaceTilemap
    {
        get => this.baseSurfaceTilemap;
        set => this.baseSurfaceTilemap = value;
    }

    /// <summary>
    /// Creates a new root GameObject on each call and returns its Tilemap. Nothing here parents or
    /// destroys it, so the caller must dispose of it. Exits whose bit is set in desiredOpenings
    /// keep the base layout.
    /// </summary>
    public Tilemap CreateHeightMarkupMapForExits(RoomWalls desiredOpenings)
    {
        GameObject newMap = new GameObject("Heightmap");

        Tilemap heightMap = newMap.AddComponent<Tilemap>();
        heightMap.CopyTilemap(this.BaseHeightMarkupMap);

        // The helper skips RoomWalls.None, so only real directions can close an exit.
        foreach (RoomWalls direction in RoomWallsUtilities.AllDirections)
        {
            this.AddExitTilesToTilemapIfClosed(ref heightMap, desiredOpenings, direction);
        }

        return heightMap;
    }

    /// <summary>
    /// Also creates a new root GameObject per call. Path tiles are layered before closed-exit
    /// surface tiles. Where both write the same cell, the exit's surface tile wins, and an eraser
    /// in either pass clears the whole column, including earlier path tiles there.
    /// </summary>
    public Tilemap CreateSurfaceMarkupMapForExits(RoomWalls desiredOpenings, RoomWalls path)
    {
        GameObject newMap = new GameObject("SurfaceMarkupMap");

        Tilemap resultSurfaceMap = newMap.AddComponent<Tilemap>();
        resultSurfaceMap.CopyTilemap(this.BaseSurfaceTilemap);

        foreach (RoomWalls direction in RoomWallsUtilities.AllDirections)
        {
            this.AddPathTilesToTilemapIfOnPath(ref resultSurfaceMap, path, direction);
        }

        foreach (RoomWalls direction in RoomWallsUtilities.AllDirections)
        {
            this.AddSurfaceTilesToTilemapIfClosed(ref resultSurfaceMap, desiredOpenings, direction);
        }

        return resultSurfaceMap;
    }

    /// <summary>
    /// Any value outside the five listed cases throws, including a combination of several direction
    /// flags.
    /// </summary>
    public Tilemap GetHeightMarkupForExit(RoomWalls exit)
    {
        switch (exit)
        {
            case RoomWalls.None:
                return this.baseHeightTilemap;

            case RoomWalls.North:
                return this.northHeightTilemap;

            case RoomWalls.East:
                return this.eastHeightTilemap;

            case RoomWalls.South:
                return this.southHeightTilemap;

            case RoomWalls.West:
                return this.westHeightTilemap;

            default:
                throw new ArgumentOutOfRangeException(
                    $"Trying to GetHeightTiles for Unrecognized Exit [{exit}]. You either sent a wrong value, or a new case needs to be handled.");
        }
    }

    public Tilemap GetSurfaceMarkupMapForExit(RoomWalls exit)
    {
        switch (exit)
        {
            case RoomWalls.None:
                return this.baseSurfaceTilemap;

            case RoomWalls.North:
                return this.northSurfaceTilemap;

            case RoomWalls.East:
                return this.eastSurfaceTilemap;

            case RoomWalls.South:
                return this.southSurfaceTilemap;

            case RoomWalls.West:
                return this.westSurfaceTilemap;

            default:
                throw new ArgumentOutOfRangeException(
                    $"Trying to GetSurfaceTiles for Unrecognized Exit [{exit}]. You either sent a wrong value, or a new case needs to be handled.");
        }
    }

    /// <summary>
    /// Reassigns only the field for the given exit; unlisted values throw with no message.
    /// </summary>
    public void SetHeightMarkupMapForExit(RoomWalls exit, Tilemap heightTilemap)
    {
        switch (exit)
        {
            case RoomWalls.None:
                this.baseHeightTilemap = heightTilemap;
                break;

            case RoomWalls.North:
                this.northHeightTilemap = heightTilemap;
                break;

            case RoomWalls.East:
                this.eastHeightTilemap = heightTilemap;
                break;

            case RoomWalls.South:
                this.southHeightTilemap = heightTilemap;
                break;

            case RoomWalls.West:
                this.westHeightTilemap = heightTilemap;
                break;

            default:
                throw new ArgumentOutOfRangeException();
        }
    }

    /// <summary>
    /// Same mapping as SetHeightMarkupMapForExit, but for the surface fields.
    /// </summary>
    public void SetSurfaceTilesForExit(RoomWalls exit, Tilemap surfaceTilemap)
    {
        switch (exit)
        {
            case RoomWalls.None:
                this.baseSurfaceTilemap = surfaceTilemap;
                break;

            case RoomWalls.North:
                this.northSurfaceTilemap = surfaceTilemap;
                break;

            case RoomWalls.East:
                this.eastSurfaceTilemap = surfaceTilemap;
                break;

            case RoomWalls.South:
                this.southSurfaceTilemap = surfaceTilemap;
                break;

            case RoomWalls.West:
                this.westSurfaceTilemap = surfaceTilemap;
                break;

            default:
                throw new ArgumentOutOfRangeException();
        }
    }

    /// <summary>
    /// Returns null for None because there is no base path map; callers must handle that.
    /// </summary>
    public Tilemap GetPathMarkupMapForExit(RoomWalls exit)
    {
        switch (exit)
        {
            case RoomWalls.None:
                return null;

            case RoomWalls.North:
                return this.northPathTilemap;

            case RoomWalls.East:
                return this.eastPathTilemap;

            case RoomWalls.South:
                return this.southPathTilemap;

            case RoomWalls.West:
                return this.westPathTilemap;

            default:
                throw new ArgumentOutOfRangeException(
                    $"Trying to GetPathMarkupMap for Unrecognized Exit [{exit}]. You either sent a wrong value, or a new case needs to be handled.");
        }
    }

    /// <summary>
    /// Builds a flag set holding each direction whose height tilemap is active and enabled. For
    /// example, active North and West maps give North plus West set.
    /// </summary>
    public RoomWalls GetActiveHeightMarkupWalls()
    {
        var heightMarkupMap = RoomWalls.None;

        foreach (RoomWalls direction in RoomWallsUtilities.AllDirections)
        {
            Tilemap tilemap = this.GetHeightMarkupForExit(direction);
            if (tilemap.isActiveAndEnabled)
            {
                RBFlagsHelper.Set(ref heightMarkupMap, direction);
            }
        }

        return heightMarkupMap;
    }

    /// <summary>
    /// Same as GetActiveHeightMarkupWalls, but tests the path tilemaps.
    /// </summary>
    public RoomWalls GetActivePathMarkupWalls()
    {
        var pathMarkupMap = RoomWalls.None;

        foreach (RoomWalls direction in RoomWallsUtilities.AllDirections)
        {
            Tilemap tilemap = this.GetPathMarkupMapForExit(direction);
            if (tilemap.isActiveAndEnabled)
            {
                RBFlagsHelper.Set(ref pathMarkupMap, direction);
            }
        }

        return pathMarkupMap;
    }

    /// <summary>
    /// Unlike the other setters, there is no None case here, so passing RoomWalls.None throws.
    /// </summary>
    public void SetPathTilesForExit(RoomWalls exit, Tilemap pathTilemap)
    {
        switch (exit)
        {
            case RoomWalls.North:
                this.northPathTilemap = pathTilemap;
                break;

            case RoomWalls.East:
                this.eastPathTilemap = pathTilemap;
                break;

            case RoomWalls.South:
                this.southPathTilemap = pathTilemap;
                break;

            case RoomWalls.West:
                this.westPathTilemap = pathTilemap;
                break;

            default:
                throw new ArgumentOutOfRangeException();
        }
    }

    /// <summary>
    /// Calls into all five height fields, so each must be assigned before this runs.
    /// </summary>
    public void RefreshAllHeightTiles()
    {
        this.baseHeightTilemap.RefreshAllTiles();
        this.northHeightTilemap.RefreshAllTiles();
        this.eastHeightTilemap.RefreshAllTiles();
        this.southHeightTilemap.RefreshAllTiles();
        this.westHeightTilemap.RefreshAllTiles();
    }

    /// <summary>
    /// Shrinks each height tilemap's bounds to the cells that hold tiles, across all five height
    /// fields.
    /// </summary>
    public void CompressHeightBounds()
    {
        this.baseHeightTilemap.CompressBounds();
        this.northHeightTilemap.CompressBounds();
        this.eastHeightTilemap.CompressBounds();
        this.southHeightTilemap.CompressBounds();
        this.westHeightTilemap.CompressBounds();
    }

    /// <summary>
    /// Applies the same offset to all fourteen tilemaps so their layers stay aligned with each
    /// other.
    /// </summary>
    public void AddOffset(Vector3Int offset)
    {
        foreach (Tilemap tilemap in this.GetAllTilemaps())
        {
            tilemap.AddOffset(offset);
        }
    }

    /// <summary>
    /// Editor-only entry point that lets offsetToApply be applied from the inspector.
    /// </summary>
    [Button]
    private void ApplyOffset()
    {
        this.AddOffset(this.offsetToApply);
    }

    /// <summary>
    /// Does nothing for None or for an exit that is open. For a closed exit, every column the
    /// closing tiles occupy is first cleared through ClearTileAtAllDepths, then the closing tiles
    /// are written. Base tiles at other depths in those columns therefore do not stay under the
    /// closing tiles.
    /// </summary>
    private void AddExitTilesToTilemapIfClosed(ref Tilemap tilemap, RoomWalls allOpenings, RoomWalls exit)
    {
        if (exit == RoomWalls.None)
        {
            return;
        }

        if (allOpenings.IsSet(exit))
        {
            // leave this exit open because this door needs to stay open
        }
        else
        {
            // Close off the exit by copying the Height Markup Map into this Height Markup Map
            // Get the closing tiles and strip away any positional depth.
            Tilemap heightTilemap = this.GetHeightMarkupForExit(exit);
            if (heightTilemap != null)
            {
                TilemapContents closingTiles = heightTilemap.GetAllNonEmptyTiles();
                foreach (KeyValuePair<Vector3Int, TileBase> kvp in closingTiles)
                {
                    tilemap.ClearTileAtAllDepths(kvp.Key.GetXY());
                }

                tilemap.OverwriteTiles(closingTiles);
            }
        }
    }

    /// <summary>
    /// Unlike the height version, there is no pre-clear. Overlapping cells are simply overwritten,
    /// and only eraser tiles clear columns, inside AddSurfaceMarkupMapToTilemap.
    /// </summary>
    private void AddSurfaceTilesToTilemapIfClosed(ref Tilemap tilemap, RoomWalls allOpenings, RoomWalls exit)
    {
        if (exit == RoomWalls.None)
        {
            return;
        }

        if (allOpenings.IsSet(exit))
        {
            // leave this exit open because this door needs to stay open
        }
        else
        {
            // Close off the exit by copying the Surface Markup Map into this Surface Markup Map
            Tilemap surfaceTilemap = this.GetSurfaceMarkupMapForExit(exit);
            if (surfaceTilemap != null)
            {
                this.AddSurfaceMarkupMapToTilemap(ref tilemap, surfaceTilemap);
            }
        }
    }

    /// <summary>
    /// Copies a direction's path tiles only when that direction's bit is set in path. A null path
    /// map for that direction is skipped.
    /// </summary>
    private void AddPathTilesToTilemapIfOnPath(ref Tilemap tilemap, RoomWalls path, RoomWalls pathDirection)
    {
        if (pathDirection == RoomWalls.None)
        {
            return;
        }

        if (path.IsSet(pathDirection))
        {
            // Copy in Path Tiles
            // Copy the Surface Markup Map into this Surface Markup Map
            Tilemap surfaceTilemap = this.GetPathMarkupMapForExit(pathDirection);
            if (surfaceTilemap != null)
            {
                this.AddSurfaceMarkupMapToTilemap(ref tilemap, surfaceTilemap);
            }
        }
    }

    /// <summary>
    /// Writes every tile first, then clears the column under each surface eraser tile. An eraser
    /// therefore removes itself together with anything that sat at any depth in its x,y column.
    /// </summary>
    private void AddSurfaceMarkupMapToTilemap(ref Tilemap tilemap, Tilemap surfaceMarkupMap)
    {
        TilemapContents surfaceTilemap = surfaceMarkupMap.GetAllNonEmptyTiles();
        tilemap.OverwriteTiles(surfaceTilemap);

        foreach (KeyValuePair<Vector3Int, TileBase> kvp in surfaceTilemap)
        {
            Vector3Int position = kvp.Key;
            // Tiles that are not SurfaceMarkupTile fail the cast. The empty catch swallows that,
            // so such tiles stay in place and the loop continues.
            try
            {
                var tile = (SurfaceMarkupTile) kvp.Value;
                if (tile.IsSurfaceEraserTile)
                {
                    tilemap.ClearTileAtAllDepths(position.GetXY());
                }
            }
            catch (InvalidCastException)
            {
            }
        }
    }

    /// <summary>
    /// Builds a new list on each call with all fourteen fields, including any that are unassigned;
    /// the order has no effect on AddOffset.
    /// </summary>
    private List<Tilemap> GetAllTilemaps()
    {
        var tilemaps = new List<Tilemap>()
        {
            this.baseHeightTilemap, this.northHeightTilemap, this.eastHeightTilemap, this.southHeightTilemap,
            this.westHeightTilemap,
            this.baseSurfaceTilemap, this.eastSurfaceTilemap, this.northSurfaceTilemap, this.southSurfaceTilemap,
            this.westSurfaceTilemap,
            this.northPathTilemap, this.eastPathTilemap, this.southPathTilemap, this.westPathTilemap
        };

        return tilemaps;
    }

    /// <summary>
    /// The search includes inactive children and this object itself. Each name must match exactly.
    /// If several tilemaps share a name, the last one visited is kept. Fields with no matching name
    /// keep their previous value. The height maps are found by the bare names such as "_North",
    /// with no prefix.
    /// </summary>
    [Button]
    private void LinkUpChildren()
    {
        Tilemap[] tilemaps = this.gameObject.GetComponentsInChildren<Tilemap>(true);
        foreach (Tilemap child in tilemaps)
        {
            if (child.name == "_Base")
            {
                this.baseHeightTilemap = child;
            }

            if (child.name == "_North")
            {
                this.northHeightTilemap = child;
            }

            if (child.name == "_East")
            {
                this.eastHeightTilemap = child;
            }

            if (child.name == "_South")
            {
                this.southHeightTilemap = child;
            }

            if (child.name == "_West")
            {
                this.westHeightTilemap = child;
            }

            if (child.name == "Surface_Base")
            {
                this.baseSurfaceTilemap = child;
            }

            if (child.name == "Surface_North")
            {
                this.northSurfaceTilemap = child;
            }

            if (child.name == "Surface_East")
            {
                this.eastSurfaceTilemap = child;
            }

            if (child.name == "Surface_South")
            {
                this.southSurfaceTilemap = child;
            }

            if (child.name == "Surface_West")
            {
                this.westSurfaceTilemap = child;
            }

            if (child.name == "Path_North")
            {
                this.northPathTilemap = child;
            }

            if (child.name == "Path_East")
            {
                this.eastPathTilemap = child;
            }

            if (child.name == "Path_South")
            {
                this.southPathTilemap = child;
            }

            if (child.name == "Path_West")
            {
                this.westPathTilemap = child;
            }
        }
    }
}
