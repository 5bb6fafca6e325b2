using System;
using UnityEngine;
using System.Collections.Generic;
using MelbeTiaGames.Tools;

/// <summary>
/// Same five-slot layout and index mapping as CompiledHeightMarkupMapGroup. Keep both
/// GetLayerIndexForWall methods in sync.
/// </summary>
[Serializable]
public struct CompiledSurfaceMarkupMapGroup
{
    /// <summary>
    /// The set of markup to use for this tilemap.
    /// Has the following layers:
    /// 0: The base markup, always used
    /// 1: The North if the base doesn't have a North exit
    /// 2: The East if the base doesn't have an East exit
    /// 3: The South if the base doesn't have a South exit
    /// 4: The West if the base doesn't have a West exit
    /// </summary>
    [SerializeField]
    private CompiledSurfaceMarkupMap[] surfaceMarkupLayers;

    /// <summary>
    /// Create a MarkupMapGroup.
    /// </summary>
    /// <param name="baseSurfaceMarkup">Compiled surface markup of the base layer.</param>
    /// <param name="northSurfaceMarkup">Compiled surface markup where a North exit exists.</param>
    /// <param name="eastSurfaceMarkup">Compiled surface markup where the East exit exists.</param>
    /// <param name="southSurfaceMarkup">Compiled surface markup where the South exit exists.</param>
    /// <param name="westSurfaceMarkup">Compiled surface markup where the West exit exists.</param>
    public CompiledSurfaceMarkupMapGroup(
        CompiledSurfaceMarkupMap baseSurfaceMarkup,
        CompiledSurfaceMarkupMap northSurfaceMarkup,
        CompiledSurfaceMarkupMap eastSurfaceMarkup,
        CompiledSurfaceMarkupMap southSurfaceMarkup,
        CompiledSurfaceMarkupMap westSurfaceMarkup)
    {
        this.surfaceMarkupLayers = new CompiledSurfaceMarkupMap[5];
        this.surfaceMarkupLayers[0] = baseSurfaceMarkup;
        this.surfaceMarkupLayers[1] = northSurfaceMarkup;
        this.surfaceMarkupLayers[2] = eastSurfaceMarkup;
        this.surfaceMarkupLayers[3] = southSurfaceMarkup;
        this.surfaceMarkupLayers[4] = westSurfaceMarkup;
    }

    public CompiledSurfaceMarkupMap GetCompiledSurfaceMarkupForExit(RoomWalls exit)
    {
        int heightMapLayerIndex = GetLayerIndexForWall(exit);
        return this.surfaceMarkupLayers[heightMapLayerIndex];
    }

    /// <summary>
    /// Gets the layers for given exits, combining the states of the layers.
    /// </summary>
    /// <returns>The layers for exits.</returns>
    /// <param name="exits">Exits.</param>
    public CompiledSurfaceMarkupMap[] GetLayersForExits(RoomWalls exits)
    {
        return GetLayersForRoomWalls(exits, true);
    }

    /// <summary>
    /// Gets the layers for given path, combining them if they ARE set.
    /// </summary>
    /// <returns>The path layers for path.</returns>
    /// <param name="path">Path to get the layers for.</param>
    public CompiledSurfaceMarkupMap[] GetPathLayersForPath(RoomWalls path)
    {
        return GetLayersForRoomWalls(path, false);
    }

    /// <summary>
    /// When combineIfSet is true, a layer is included if its direction is NOT set, as for walls
    /// that are not exits. When it is false, a layer is included only if its direction is set, as
    /// for path directions. None is never set, so the base layer is returned only in the first
    /// mode.
    /// </summary>
    private CompiledSurfaceMarkupMap[] GetLayersForRoomWalls(RoomWalls exits, bool combineIfSet)
    {
        // Get layers that should be included, based on the exits.
        // For each direction that isn't an exit, add the respective markup map
        List<CompiledSurfaceMarkupMap> mapsToReturn = new List<CompiledSurfaceMarkupMap>();
        foreach (RoomWalls direction in RoomWallsUtilities.AllDirectionsAndNone)
        {
            // If Exits doesn't have this flag set, that means we want this markup, because it's not an exit
            if (exits.IsSet(direction) != combineIfSet)
            {
                int layerIndex = GetLayerIndexForWall(direction);
                mapsToReturn.Add(this.surfaceMarkupLayers[layerIndex]);
            }
        }

        // Order follows RoomWallsUtilities.AllDirectionsAndNone, and that order becomes flatten
        // priority, so later entries win.
        return mapsToReturn.ToArray();
    }

    private static int GetLayerIndexForWall(RoomWalls wall)
    {
        if (wall == RoomWalls.None)
        {
            return 0;
        }

        if (wall == RoomWalls.North)
        {
            return 1;
        }

        if (wall == RoomWalls.East)
        {
            return 2;
        }

        if (wall == RoomWalls.South)
        {
            return 3;
        }

        if (wall == RoomWalls.West)
        {
            return 4;
        }

        // Invalid direction. This shouldn't happen
        return 0;
    }
}
