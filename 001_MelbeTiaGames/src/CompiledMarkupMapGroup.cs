using UnityEngine;
using System;
using System.Collections.Generic;
using MelbeTiaGames.Tools;

/// <summary>
/// Holds one height group and two surface groups: base exits and chosen path. Layer 0 of the path
/// group is always an empty map.
/// </summary>
[Serializable]
public class CompiledMarkupMapGroup
{
    /// <summary>
    /// The compiled height markup group.
    /// </summary>
    [SerializeField]
    private CompiledHeightMarkupMapGroup heightMarkupGroup;

    /// <summary>
    /// The surface markup group.
    /// </summary>
    [SerializeField]
    private CompiledSurfaceMarkupMapGroup surfaceMarkupGroupBase;

    [SerializeField]
    private CompiledSurfaceMarkupMapGroup surfaceMarkupGroupPath;

    /// <summary>
    /// Initializes a new instance of the <see cref="CompiledMarkupMapGroup"/> class.
    /// </summary>
    /// <param name="heightGroup">Height group.</param>
    /// <param name="baseSurfaceGroup">Surface group.</param>
    public CompiledMarkupMapGroup(CompiledHeightMarkupMapGroup heightGroup, CompiledSurfaceMarkupMapGroup baseSurfaceGroup, CompiledSurfaceMarkupMapGroup pathSurfaceGroup)
    {
        this.heightMarkupGroup = heightGroup;
        this.surfaceMarkupGroupBase = baseSurfaceGroup;
        this.surfaceMarkupGroupPath = pathSurfaceGroup;
    }

    /// <summary>
    /// Extracts a CompiledMarkupMapGroup from a MarkupMapGroup component.
    /// </summary>
    /// <returns>The from markup map component.</returns>
    /// <param name="markupComponent">Markup component.</param>
    public static CompiledMarkupMapGroup ExtractFromMarkupMapComponent(MarkupMapGroup markupComponent)
    {
        // Argument order must be base, North, East, South, West to match the layer indices used by
        // the group.
        CompiledHeightMarkupMapGroup heightMarkup = new CompiledHeightMarkupMapGroup(
            CompiledHeightMarkupMapUtilities.GenerateFromHeightMarkupTilemap(markupComponent.BaseHeightMarkupMap),
            CompiledHeightMarkupMapUtilities.GenerateFromHeightMarkupTilemap(markupComponent.GetHeightMarkupForExit(RoomWalls.North)),
            CompiledHeightMarkupMapUtilities.GenerateFromHeightMarkupTilemap(markupComponent.GetHeightMarkupForExit(RoomWalls.East)),
            CompiledHeightMarkupMapUtilities.GenerateFromHeightMarkupTilemap(markupComponent.GetHeightMarkupForExit(RoomWalls.South)),
            CompiledHeightMarkupMapUtilities.GenerateFromHeightMarkupTilemap(markupComponent.GetHeightMarkupForExit(RoomWalls.West)));

        CompiledSurfaceMarkupMapGroup surfaceMarkup = new CompiledSurfaceMarkupMapGroup(
            CompiledSurfaceMarkupMapUtilities.GenerateFromSurfaceMarkupTilemap(markupComponent.BaseSurfaceTilemap),
            CompiledSurfaceMarkupMapUtilities.GenerateFromSurfaceMarkupTilemap(markupComponent.GetSurfaceMarkupMapForExit(RoomWalls.North)),
            CompiledSurfaceMarkupMapUtilities.GenerateFromSurfaceMarkupTilemap(markupComponent.GetSurfaceMarkupMapForExit(RoomWalls.East)),
            CompiledSurfaceMarkupMapUtilities.GenerateFromSurfaceMarkupTilemap(markupComponent.GetSurfaceMarkupMapForExit(RoomWalls.South)),
            CompiledSurfaceMarkupMapUtilities.GenerateFromSurfaceMarkupTilemap(markupComponent.GetSurfaceMarkupMapForExit(RoomWalls.West)));

        // For now just use empty because we don't have base path.
        CompiledSurfaceMarkupMapGroup pathMarkup = new CompiledSurfaceMarkupMapGroup(
            new CompiledSurfaceMarkupMap(),
            CompiledSurfaceMarkupMapUtilities.GenerateFromSurfaceMarkupTilemap(markupComponent.GetPathMarkupMapForExit(RoomWalls.North)),
            CompiledSurfaceMarkupMapUtilities.GenerateFromSurfaceMarkupTilemap(markupComponent.GetPathMarkupMapForExit(RoomWalls.East)),
            CompiledSurfaceMarkupMapUtilities.GenerateFromSurfaceMarkupTilemap(markupComponent.GetPathMarkupMapForExit(RoomWalls.South)),
            CompiledSurfaceMarkupMapUtilities.GenerateFromSurfaceMarkupTilemap(markupComponent.GetPathMarkupMapForExit(RoomWalls.West)));

        // The path group's base slot is a blank map, so GetCompiledSurfacePathMarkupForExit(None)
        // returns an empty map.
        return new CompiledMarkupMapGroup(heightMarkup, surfaceMarkup, pathMarkup);
    }

    /// <summary>
    /// Flattens the height markup layers for the given exits.
    /// </summary>
    /// <param name="writeLayer">Write layer. Should be empty/blank</param>
    /// <param name="exits">Exits present in the command room.</param>
    /// <param name="offset">Offset. Ideally this is roomSize * markerPosition + worldPosition.</param>
    public void FlattenHeightMarkupForExits(
        ref CompiledHeightMarkupMap writeLayer,
        RoomWalls exits,
        Vector3Int offset)
    {
        // Height uses a Vector3Int offset because its z shifts heights, whereas surface markup
        // takes only a 2D offset.
        this.heightMarkupGroup.FlattenHeightMarkupForExits(ref writeLayer, exits, offset);
    }

    /// <summary>
    /// Flattens the surface markup for exits and paths.
    /// </summary>
    /// <param name="writeMarkupMap">Write markup map. Should be blank.</param>
    /// <param name="exits">Exits available for this command room</param>
    /// <param name="path">Path this command room has chosen</param>
    /// <param name="offset">Offset. Ideally this is room size * marker position + world position.</param>
    public void FlattenSurfaceMarkupForExits(
        ref CompiledSurfaceMarkupMap writeMarkupMap,
        RoomWalls exits,
        RoomWalls path,
        Vector2Int offset)
    {
        // Make a list for both exits and path so we don't need to make two calls here.
        CompiledSurfaceMarkupMap[] exitLayers = this.surfaceMarkupGroupBase.GetLayersForExits(exits);
        // The path selection is inverted: a path layer is included only when its direction IS set
        // in path, unlike exit layers.
        CompiledSurfaceMarkupMap[] pathLayers = this.surfaceMarkupGroupPath.GetPathLayersForPath(path);
        List<CompiledSurfaceMarkupMap> mapsToFlatten = new List<CompiledSurfaceMarkupMap>();
        // Exit layers go in before path layers, so path markup overwrites exit markup wherever
        // both have tiles.
        mapsToFlatten.AddRange(exitLayers);
        mapsToFlatten.AddRange(pathLayers);

        CompiledSurfaceMarkupMapUtilities.FlattenSurfaceMarkupMaps(ref writeMarkupMap, offset, mapsToFlatten.ToArray());
    }

    public CompiledHeightMarkupMap GetCompiledHeightMarkupForExit(RoomWalls exit)
    {
        return this.heightMarkupGroup.GetCompiledHeightMarkupForExit(exit);
    }

    /// <summary>
    /// Gets the compiled surface markup for a given exit.
    /// </summary>
    /// <returns>The compiled surface markup for exit.</returns>
    /// <param name="exit">Exit, expected to be a one-directional flag.</param>
    public CompiledSurfaceMarkupMap GetCompiledSurfaceMarkupForExit(RoomWalls exit)
    {
        // Exit must be a single direction or None. Combined flags fall back to the base layer.
        return this.surfaceMarkupGroupBase.GetCompiledSurfaceMarkupForExit(exit);
    }

    /// <summary>
    /// Gets the compiled surface path markup for exit.
    /// </summary>
    /// <returns>The compiled surface path markup for exit.</returns>
    /// <param name="exit">Exit.</param>
    public CompiledSurfaceMarkupMap GetCompiledSurfacePathMarkupForExit(RoomWalls exit)
    {
        return this.surfaceMarkupGroupPath.GetCompiledSurfaceMarkupForExit(exit);
    }
}
