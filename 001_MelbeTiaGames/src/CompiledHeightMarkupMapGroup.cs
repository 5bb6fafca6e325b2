using UnityEngine;
using MelbeTiaGames.Tools;
using System;

/// <summary>
/// Serializable struct, so copies share the layers array by reference. Index 0 is the base layer
/// and indices 1 to 4 are North, East, South, West, matching GetLayerIndexForWall.
/// </summary>
[Serializable]
public struct CompiledHeightMarkupMapGroup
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
    private CompiledHeightMarkupMap[] heightMarkupLayers;

    /// <summary>
    /// Create a MarkupMapGroup.
    /// </summary>
    /// <param name="baseHeightMarkup">Compiled height markup of the base layer.</param>
    /// <param name="northHeightMarkup">Compiled height markup where a North exit exists.</param>
    /// <param name="eastHeightMarkup">Compiled height markup where the East exit exists.</param>
    /// <param name="southHeightMarkup">Compiled height markup where the South exit exists.</param>
    /// <param name="westHeightMarkup">Compiled height markup where the West exit exists.</param>
    public CompiledHeightMarkupMapGroup(
        CompiledHeightMarkupMap baseHeightMarkup,
        CompiledHeightMarkupMap northHeightMarkup,
        CompiledHeightMarkupMap eastHeightMarkup,
        CompiledHeightMarkupMap southHeightMarkup,
        CompiledHeightMarkupMap westHeightMarkup)
    {
        // Always exactly five layers. Callers index this array through GetLayerIndexForWall, which
        // never returns more than 4.
        this.heightMarkupLayers = new CompiledHeightMarkupMap[5];
        this.heightMarkupLayers[0] = baseHeightMarkup;
        this.heightMarkupLayers[1] = northHeightMarkup;
        this.heightMarkupLayers[2] = eastHeightMarkup;
        this.heightMarkupLayers[3] = southHeightMarkup;
        this.heightMarkupLayers[4] = westHeightMarkup;
    }

    /// <summary>
    /// A combined flag such as North|East matches none of the checks in GetLayerIndexForWall, so it
    /// returns the base layer rather than throwing.
    /// </summary>
    public CompiledHeightMarkupMap GetCompiledHeightMarkupForExit(RoomWalls exit)
    {
        int heightMapLayerIndex = GetLayerIndexForWall(exit);
        return this.heightMarkupLayers[heightMapLayerIndex];
    }

    /// <summary>
    /// Flattens the heights for all exits except the indicated one.
    /// </summary>
    /// <param name="writeLayer">Write layer. Should be empty.</param>
    /// <param name="exits">Exits to exclude from the writing. IF they exist, the height will not get written.</param>
    /// <param name="offset">Offset. Ideally blockDimensions * markerPosition + worldPosition.</param>
    public void FlattenHeightMarkupForExits(
        ref CompiledHeightMarkupMap writeLayer,
        RoomWalls exits,
        Vector3Int offset)
    {
        // Get layers that should be included, based on the exits.
        // For each direction that isn't an exit, add the respective markup map
        System.Collections.Generic.List<CompiledHeightMarkupMap> markupMapsToFlatten = new System.Collections.Generic.List<CompiledHeightMarkupMap>();
        // None is included in the enumeration and maps to index 0. Because exits.IsSet(None) is
        // expected to be false, the base layer is always added first and so has the lowest
        // priority.
        foreach (RoomWalls direction in RoomWallsUtilities.AllDirectionsAndNone)
        {
            // If Exits doesn't have this flag set, that means we want this markup, because it's not an exit
            if (!exits.IsSet(direction))
            {
                int layerIndex = GetLayerIndexForWall(direction);
                markupMapsToFlatten.Add(this.heightMarkupLayers[layerIndex]);
            }
        }

        // List order is the flatten priority, so the base layer comes first and later direction
        // layers overwrite the cells they share with it.
        CompiledHeightMarkupMapUtilities.FlattenHeightMarkupMaps(ref writeLayer, offset, markupMapsToFlatten.ToArray());
    }

    /// <summary>
    /// Only exact single-direction values and None are recognised. Anything else falls back to 0,
    /// the base layer.
    /// </summary>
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
