/// <summary>
/// Layers of the world map's blueprint view.
/// </summary>
public static class GameLayers
{
    /// <summary>
    /// The physics layer of the fading blueprint tiles, which only the render-texture camera draws.
    /// </summary>
    public const int BlueprintWorldmapFade = 31;

    /// <summary>
    /// The ID of the sorting layer of the fading blueprint tiles.
    /// </summary>
    public const int BlueprintWorldmapFadeSortingID = 1518350233;
}
