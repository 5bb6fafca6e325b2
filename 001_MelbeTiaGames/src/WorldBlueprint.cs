using UnityEngine;

/// <summary>
/// The generated world of a run: the room grid of every biome together, as WorldGenerator built
/// it. The save game keeps it in memory only; the seed it came from is what gets saved.
/// </summary>
public class WorldBlueprint
{
    /// <summary>
    /// A world with no rooms.
    /// </summary>
    public static readonly WorldBlueprint Empty = new WorldBlueprint(RoomGridBlueprint.Empty);

    public WorldBlueprint(RoomGridBlueprint worldGrid)
    {
        this.WorldGrid = worldGrid;
    }

    /// <summary>
    /// The whole world's grid; one cell per room, biomes side by side.
    /// </summary>
    public RoomGridBlueprint WorldGrid { get; private set; }

    public Vector2Int Dimensions
    {
        get { return this.WorldGrid.Dimensions; }
    }

    public RoomBlueprint GetRoomBlueprintAtCell(Vector2Int cell)
    {
        return this.WorldGrid.GetBlueprintByLocalCoordinate(cell);
    }

    public BiomeID GetBiomeIDForCell(Vector2Int cell)
    {
        return this.GetRoomBlueprintAtCell(cell).BiomeID;
    }

    public bool DoesBiomeContainRoomCateogry(BiomeID biomeID, RoomInfo.Category category)
    {
        return this.WorldGrid.DoesBiomeContainRoomCateogry(biomeID, category);
    }

    /// <summary>
    /// Throws KeyNotFoundException when the biome has no room of the category.
    /// </summary>
    public Vector2Int GetCellForCategoryInBiome(BiomeID biomeID, RoomInfo.Category category)
    {
        return this.WorldGrid.GetCellForCategoryInBiome(biomeID, category);
    }

    /// <summary>
    /// A copy of the biome's bounding rectangle, with cells of other biomes left Null.
    /// </summary>
    public RoomGridBlueprint GetRoomGridForBiome(BiomeID biomeID)
    {
        return this.WorldGrid.GetRoomGridForBiome(biomeID);
    }

    /// <summary>
    /// The world cell of the biome grid's (0, 0).
    /// </summary>
    public Vector2Int GetWorldOriginForBiomeID(BiomeID biomeID)
    {
        return this.WorldGrid.GetWorldOriginForBiomeID(biomeID);
    }
}
