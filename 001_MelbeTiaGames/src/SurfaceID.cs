/// <summary>
/// The kinds of ground a character can stand on. The values match the sorting Z of
/// SurfaceMarkupTile, which compiled surface maps use as bit indices, so every name must have a
/// value from that table: NONE and Stone share the value of Default, the plain ground that no
/// surface tile paints.
/// </summary>
public enum SurfaceID
{
    Default = 0,

    /// <summary>
    /// No surface: the same value as Default, which gets no surface tilemap.
    /// </summary>
    NONE = Default,

    /// <summary>
    /// Plain rock ground: the same value as Default.
    /// </summary>
    Stone = Default,
    Grass = 1,
    Dirt = 2,
    Ice = 3,
    Pit = 4,
    WaterShallow = 5,
    WaterDeep = 6,
    MuckShallow = 7,
    MuckDeep = 8,
    Acid = 9,
    Quicksand = 10,
}
